// Stand-in for UnityEngine.Events.UnityEventBase (Unity engine): the listener list shared by UnityEvent and UnityEvent<T0>.
// Invoke runs the listeners in the order they were added, over a snapshot taken when it starts:
// a listener added or removed during an Invoke takes effect from the next Invoke, as in Unity.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    [Serializable]
    public abstract class UnityEventBase
    {
        [NonSerialized]
        private List<Delegate> m_Calls = new List<Delegate>();

        public void RemoveAllListeners()
        {
            Calls.Clear();
        }

        protected void AddCall(Delegate call)
        {
            if (call != null)
            {
                Calls.Add(call);
            }
        }

        protected void RemoveCall(Delegate call)
        {
            Calls.RemoveAll(d => d.Equals(call));
        }

        protected Delegate[] Snapshot()
        {
            return Calls.ToArray();
        }

        // A clone made by Instantiate or a deserializer may skip field initializers.
        private List<Delegate> Calls
        {
            get
            {
                if (m_Calls == null)
                {
                    m_Calls = new List<Delegate>();
                }
                return m_Calls;
            }
        }
    }
}
