/*
 * Base for elements that apply a change with optional delay and duration and then call back. Apply
 * filters out edit-mode-ignored and disabled elements and resolves transition params into a fresh
 * copy. Outside play mode it zeroes delay and duration, then either waits in a coroutine or calls
 * DoApply at once. Subclasses override DoApply or ApplyDone; the base versions just invoke done
 * with this element.
 */
using UnityEngine;

using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

namespace ZENTANOR{

    public class ProtoElement : MonoEntity {

        public bool ignoreInEditMode;
        protected bool _isDelaying;

        protected ITransitionParams attachedTransitionParams;

        // -- this calls back when the tween finishes
        public bool Apply(ITransitionParams transitionParams, Action<ProtoElement> done = null){

            // Returns true when the element is skipped in edit mode, without calling done, and
            // false when it is disabled, after calling done.
            bool isPlaying = Application.isPlaying;
            if(ignoreInEditMode && !isPlaying) {
                return true;
            }
            if(ApplyDoneIfDisabled(done)) {
                return false;
            }

            // The result is always a copy or a new object, so zeroing delay and duration below
            // never changes a component's own values.
            transitionParams = UseTransitionParams(transitionParams);

            //in edit, skip the transition
            if(!isPlaying) transitionParams.delay = 0;
            if(!isPlaying) transitionParams.duration = 0;


            //play the tween
            if(transitionParams.delay > 0 ){
                StartCoroutine( ApplyAfterDelay(transitionParams, done ) );
            }else{
                DoApply(transitionParams, done);
            }
            return true;
        }

        virtual protected void DoApply(ITransitionParams transitionParams, Action<ProtoElement> done = null){
            ApplyDone(done);
        }


        private bool ApplyDoneIfDisabled(Action<ProtoElement> done = null){
            if(isEnabled == false) {
                done?.Invoke(this);
                return true;
            }
            return false;
        }

        // should override to add things
        protected virtual void ApplyDone(Action<ProtoElement> done = null){
            done?.Invoke(this);
        }



        public ITransitionParams UseTransitionParams(ITransitionParams transitionParams){

            // The component lookup is cached once found; while none is found, every call looks
            // again.
            if(attachedTransitionParams == null) {
                attachedTransitionParams = gameObject.GetComponent<ITransitionParams>();
            }
            // An attached ITransitionParams wins over the passed params, the reverse of
            // TKeyframe.UseParams. With neither, the default is 0.33 seconds, no delay and linear
            // ease.
            if (attachedTransitionParams != null) return DupeParams(attachedTransitionParams);

            if(transitionParams == null) return new TransitionParams{duration=0.33f, delay=0.0f, ease=TransitionEasing.Ease.Linear};

            return DupeParams(transitionParams);
        }


        private TransitionParams DupeParams (ITransitionParams transitionParams){
            return new TransitionParams{duration= transitionParams.duration, delay=transitionParams.delay, ease=transitionParams.ease}; 
        }

        /// <summary>
        /// Prefers a MonoTransitionParams component; without one, edit mode gets duration 0 and
        /// play mode falls back to UseTransitionParams with no params.
        /// </summary>
        protected ITransitionParams TransitionParamsFromMonoTransitionParams(){
            MonoTransitionParams appliedParams = gameObject.GetComponent<MonoTransitionParams>();
            if(appliedParams != null) return new TransitionParams{duration= appliedParams.duration, delay=appliedParams.delay, ease=appliedParams.ease};
            if(!Application.isPlaying) return new TransitionParams{duration=0};

            return UseTransitionParams(null);
        }

        virtual protected IEnumerator ApplyAfterDelay(ITransitionParams transitionParams, Action<ProtoElement> done=null){
            // While a delay is pending, further delayed applies return at once and their done is
            // not called.
            if(_isDelaying) yield break;
            _isDelaying = true;
            
            yield return new WaitForSeconds(transitionParams.delay);
            DoApply(transitionParams, done); 

            _isDelaying = false;
        }
    }
}
