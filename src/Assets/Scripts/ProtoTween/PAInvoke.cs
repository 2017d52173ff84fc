/*
 * Action element that fires a UnityEvent set up in the inspector, then reports done at once within
 * the same call.
 */
using System;
using UnityEngine;

namespace ZENTANOR {
    public class PAInvoke : ProtoActionElement {
        // ---------
        [Serializable]
        public class PAInvokeFuntion : UnityEngine.Events.UnityEvent {}

        [SerializeField]
        private PAInvokeFuntion m_OnApply = new PAInvokeFuntion ();
        public PAInvokeFuntion onApply { get { return m_OnApply; } set { m_OnApply = value; } }

        override protected void StartAction(Action<ProtoElement> done = null){
            if (m_OnApply != null)
            m_OnApply.Invoke ();

            ApplyDone(done);
        }

    }
}
