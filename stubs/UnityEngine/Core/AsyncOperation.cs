// Stand-in for UnityEngine.AsyncOperation (Unity engine): an operation that completes on a later frame (scene load/unload).
// A handler added to 'completed' after completion runs at once, as in Unity.
using System;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        private Action<AsyncOperation> completedHandlers;

        public bool isDone { get; private set; }

        public event Action<AsyncOperation> completed
        {
            add
            {
                if (isDone)
                {
                    value?.Invoke(this);
                    return;
                }
                completedHandlers += value;
            }
            remove
            {
                completedHandlers -= value;
            }
        }

        // Marks the operation done and runs the 'completed' handlers (for the stand-ins that start operations).
        internal void Complete()
        {
            if (isDone)
            {
                return;
            }
            isDone = true;
            Action<AsyncOperation> handlers = completedHandlers;
            completedHandlers = null;
            if (handlers == null)
            {
                return;
            }
            foreach (Action<AsyncOperation> handler in handlers.GetInvocationList())
            {
                try
                {
                    handler(this);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }
}
