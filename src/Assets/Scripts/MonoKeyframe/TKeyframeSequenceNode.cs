/*
 * Plays all of its keyframe references at once with the same params and calls back when as many
 * completions have arrived as there are references. The counter and callback are fields, so
 * calling Play again resets both.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using EmbeddedConfigs;

namespace ZENTANOR {
    /// <summary>
    /// TKeyframeSequenceNode.
    /// </summary>

    public class TKeyframeSequenceNode : ProtoElement{

        [ExpandableAttribute]
        public List <TKeyframeRef> keyframeRefs;

        private Action<TKeyframeSequenceNode> _playDone;
        private int _keyframeRefIdx;

        public void Play(ITransitionParams transitionParams, Action<TKeyframeSequenceNode> playDone){
            _playDone = playDone;
            _keyframeRefIdx = 0;

            // With an empty list no completion ever arrives, so playDone is not called; the same
            // holds if any reference never calls back.
            foreach (TKeyframeRef keyframe in keyframeRefs){
                keyframe.Play(transitionParams, KeyframeDone);
            }
        }
        private void KeyframeDone(ProtoElement keyframe){
            _keyframeRefIdx++;
            if(_keyframeRefIdx >= keyframeRefs.Count){
                PlayDone();
            }
        }
        private void PlayDone(){
            _playDone?.Invoke(this);
        }



        // --- edit time list update (editor helper)
        virtual public void EditorUpdateList(){
            keyframeRefs = new List<TKeyframeRef>();
            foreach (Transform child in transform){
                TKeyframeRef keyframeRef = child.gameObject.GetComponent<TKeyframeRef>();
                if(keyframeRef != null && keyframeRef.isEnabled == true) keyframeRefs.Add(keyframeRef);
            }
        }

        public void OnDrawGizmosSelected() {
            // In edit mode, selecting the node previews it by playing with no params and no
            // callback.
            if(Application.isPlaying) return;   
            Play(null, null);
        }

    }
}
