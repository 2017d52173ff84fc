/*
 * Holds an ordered list of keyframes and plays one by reference or by its id. It passes itself as
 * the group, so the keyframe can read the group's transition params.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ZENTANOR {

    /// <summary>
    /// TKeyframe group
    /// groups keyframes, can be animated by name
    /// </summary>

    public class TKeyframeGroup : ProtoElement{

        public List <TKeyframe> keyframes;

        // --- play a keyframe by name (string)
        public void PlayKeyframeNamed(ITransitionParams transitionParams, string keyframeName, Action<ProtoElement> playDone){


            TKeyframe keyframeToPlay = null;
            // Linear search where the first keyframe whose id matches wins; if none matches,
            // nothing plays and playDone is never called.
            foreach (TKeyframe keyframe in keyframes) { 
                if ( keyframe.id == keyframeName){
                    keyframeToPlay = keyframe;
                    break;
                }
            }

            PlayKeyframe(transitionParams, keyframeToPlay, playDone);
        }

        // --- play a keyframe
        public void PlayKeyframe(ITransitionParams transitionParams, TKeyframe keyframe, Action<ProtoElement> playDone){
            keyframe?.Play(transitionParams, this, playDone);
        }


        // --- edit time list update (editor helper)
        virtual public void EditorUpdateList(){
            // Rebuilds the list from direct children in hierarchy order, skipping children with no
            // TKeyframe or with isEnabled false.
            keyframes = new List<TKeyframe>();
            foreach (Transform child in transform){
                TKeyframe keyframe = child.gameObject.GetComponent<TKeyframe>();
                if(keyframe != null && keyframe.isEnabled == true) keyframes.Add(keyframe);
            }
        }

    }
}
