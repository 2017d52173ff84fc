/*
 * Moves a target transform to the local position, scale and rotation held by this keyframe's own
 * transform. It either tweens there with DOTween or snaps there. Play picks the timing in this
 * order: explicit params, then an ITransitionParams on this object, then one on the group (passed
 * in or found on the parent). In edit mode no params are resolved, and StartTween treats null
 * params as zero duration. A positive delay goes through a coroutine that calls StartTween;
 * otherwise DoApply runs straight away, with done passed along either path.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using DG.Tweening;


namespace ZENTANOR {

    /// <summary>
    /// TKeyframe
    /// keyframes are used to set a specific state relative to the starting state
    /// they can be applied instantly, with delay or over time.
    /// 
    /// keyframes are grouped by TKeyframeGroup
    /// 
    /// </summary>

    /// <summary>
    /// keyframe - animations (including component like color and text)
    /// </summary>
    public class TKeyframe : ProtoTweenElement {

        // ------------------
        // Aplly a keyframe any time, any way
        // ------------------
        public void Play(ITransitionParams transitionParams, TKeyframeGroup group, Action<ProtoElement> done){
            // ignoreInEditMode keeps the keyframe from touching the scene while editing; this
            // early return also means done is not called.
            bool playMode = Application.isPlaying;
            if(ignoreInEditMode && !playMode) {
                return;
            }

            transitionParams = UseParams(transitionParams, group);

            //in edit, skip the transition
            if(!playMode && transitionParams != null) transitionParams.delay = 0;
            if(!playMode && transitionParams != null) transitionParams.duration = 0;

            //play the tween
            if(transitionParams != null && transitionParams.delay > 0 ){
                // Only one delay can wait at a time: PlayAfterDelay exits at once while
                // _isDelaying is set, so a second call during the wait does not play.
                StartCoroutine( PlayAfterDelay(transitionParams, done ) );
            }else{
                DoApply(transitionParams, done);
            }
        }


        /// <summary>
        /// Returns null outside play mode. Example: with null params, no ITransitionParams on this
        /// keyframe, and a parent group that has one, the group's component is returned.
        /// </summary>
        private ITransitionParams UseParams(ITransitionParams transitionParams, TKeyframeGroup group){

            if(!Application.isPlaying) return null;

            // attached to keyframe ref
            if(transitionParams != null) return transitionParams;
            
            // attached to keyframe
            ITransitionParams ap = gameObject.GetComponent<ITransitionParams>();
            if ( ap != null) return ap;

            if( group == null) {
                // A null group falls back to the TKeyframeGroup on the parent object, the same
                // layout EditorUpdateList collects from.
                group = transform.parent.gameObject.GetComponent<TKeyframeGroup>();
            }
            if ( group == null) return null;

            ITransitionParams gp = group.gameObject.GetComponent<ITransitionParams>();
            return gp;
        }


     
        override protected void StartTween(ITransitionParams transitionParams, Action<ProtoElement> done=null){
            //check for edit time vs play time when tweening
            float duration = 0;
            if(transitionParams != null) duration = transitionParams.duration;

            if(duration > 0){
                DG.Tweening.Ease dgEase = DGEase(transitionParams.ease);

                // The count 3 matches the three tweens started here, and each tween's completion
                // reports to AllTweensDone with the same done.
                TrackTweenCount(3);
                target.transform.DOLocalMove(transform.localPosition, transitionParams.duration, false).SetEase(dgEase).OnComplete(
                    () =>{
                        AllTweensDone(done);
                    }
                );

                target.transform.DOScale(transform.localScale, transitionParams.duration).SetEase(dgEase).OnComplete(
                    () =>{
                        AllTweensDone(done);
                    }
                );

                target.transform.DOLocalRotate(transform.localEulerAngles, transitionParams.duration, RotateMode.Fast).SetEase(dgEase).OnComplete(
                    () =>{
                        AllTweensDone(done);
                    }
                );

            }else{
                target.localPosition = transform.localPosition;
                target.localScale = transform.localScale;
                target.localRotation = transform.localRotation;

                ApplyDone(done);
            }
        }

        protected virtual IEnumerator PlayAfterDelay(ITransitionParams transitionParams, Action <ProtoElement>done=null){
            if(_isDelaying) yield break;
            _isDelaying = true;

            yield return new WaitForSeconds(transitionParams.delay);

            StartTween(transitionParams, done);

            _isDelaying = false;
        }

    }
}
