using UnityEngine;
using System;

namespace ZENTANOR{

    // ------------------
    // does an 'action' as a protoelement
    // ------------------
    
    public class ProtoActionElement : ProtoElement {
        

        public Transform target; // each action will assume this and only to this (not included in lists, don't want accidental multi action stuff)

        /// <summary>
        /// Actions ignore the transition params, but Apply still honours their delay before calling
        /// this.
        /// </summary>
        override protected void DoApply(ITransitionParams transitionParams, Action<ProtoElement> done = null){
            StartAction(done);
        }

        virtual protected void StartAction(Action<ProtoElement> done = null) {
            ApplyDone(done);
        }

        // ------------------
        // this only works with non delayed action
        // if you have delay it will not work in editor
        // ------------------
        virtual protected void OnDrawGizmosSelected(){
            // Editor preview: selecting the element runs the action at once, without delay and
            // without a callback.
            if(Application.isPlaying) return;
            if(target != null){
                StartAction();
            }
        }

    }
}
