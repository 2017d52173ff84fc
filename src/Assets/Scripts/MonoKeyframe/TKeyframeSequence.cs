using System.Collections.Generic;
using UnityEngine;

namespace ZENTANOR {

    /// <summary>
    /// TKeyframeSequence
    /// a sequence of keyframe nodes
    /// 
    /// </summary>
    public class TKeyframeSequence : ProtoElement{

        public List <TKeyframeSequenceNode> nodes;


        // --- edit time list update (editor helper)
        virtual public void EditorUpdateList(){
            // Starts from an empty list, so only enabled nodes that are direct children are kept,
            // in hierarchy order.
            nodes = new List<TKeyframeSequenceNode>();
            foreach (Transform child in transform){
                TKeyframeSequenceNode keyframe = child.gameObject.GetComponent<TKeyframeSequenceNode>();
                if(keyframe != null && keyframe.isEnabled == true) nodes.Add(keyframe);
            }
        }
    }
}
