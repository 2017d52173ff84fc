/*
 * Points at a keyframe either directly or through a group plus keyframe name, and forwards Play to
 * whichever is set.
 */
using System;
using UnityEngine;
using EmbeddedConfigs;

namespace ZENTANOR {
    /// <summary>
    /// TKeyframeRef
    /// reference to a TKeyframeGroup/TKeyframe
    /// (ref by keyframe, or by group and name)
    /// </summary>

    public class TKeyframeRef : ProtoElement {

        [ExpandableAttribute]
        public TKeyframeGroup group;


        [ExpandableAttribute]
        public TKeyframe keyframe;
        public String keyframeName;

        public void Play(ITransitionParams transitionParams, Action<ProtoElement> done){
            // A direct keyframe wins over group and name; group may be null here, and then the
            // keyframe looks up its parent's group. With neither usable, an error is logged and
            // done is not called.
            if(keyframe != null){
                keyframe.Play(transitionParams, group, done);
                return;
            }else if(group != null && keyframeName != null) {
                group.PlayKeyframeNamed(transitionParams, keyframeName, done);
                return;
            }
            Debug.LogError("[TKeyframeRef] Play - can not play: missing keyframe, or ground and name\n", this);
        }


 
    }



}
