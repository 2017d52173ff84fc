/*
 * Action element that sets its target's GameObject active or inactive, then reports done; a null
 * target only skips the change.
 */
using UnityEngine;
using System;


namespace ZENTANOR{

    public class PASetActive : ProtoActionElement {
        public bool active;

        override protected void StartAction(Action<ProtoElement> done = null){
            target?.gameObject.SetActive(active);

            ApplyDone(done);
        }
    }

}
