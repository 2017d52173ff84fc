// Part of the UnityEngine stand-in (not a Unity type): the single-threaded SynchronizationContext of the frame loop, like
// Unity's UnitySynchronizationContext. Posted continuations (of 'async void' methods, awaits) are queued from any thread and
// run on the loop's thread when the next frame drains the queue.
using System;
using System.Collections.Generic;
using System.Threading;

namespace UnityEngine.StandIn
{
    internal sealed class FrameSynchronizationContext : SynchronizationContext
    {
        internal static readonly FrameSynchronizationContext Instance = new FrameSynchronizationContext();

        private readonly object gate = new object();
        private List<(SendOrPostCallback callback, object state)> queue = new List<(SendOrPostCallback, object)>();
        private int loopThreadId = -1;

        internal void Install()
        {
            loopThreadId = Environment.CurrentManagedThreadId;
            SetSynchronizationContext(this);
        }

        // Runs the action with this context current on the calling thread and puts the thread's own context back afterwards,
        // so that app code started by a frame or a host action continues on the frame loop without leaving a test's thread on it.
        internal T Within<T>(Func<T> action)
        {
            SynchronizationContext previous = Current;
            if (previous == this)
            {
                return action();
            }
            loopThreadId = Environment.CurrentManagedThreadId;
            SetSynchronizationContext(this);
            try
            {
                return action();
            }
            finally
            {
                SetSynchronizationContext(previous);
            }
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            lock (gate)
            {
                queue.Add((d, state));
            }
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Environment.CurrentManagedThreadId == loopThreadId)
            {
                d(state);
                return;
            }
            using (ManualResetEventSlim finished = new ManualResetEventSlim())
            {
                Post(s =>
                {
                    try
                    {
                        d(s);
                    }
                    finally
                    {
                        finished.Set();
                    }
                }, state);
                finished.Wait();
            }
        }

        public override SynchronizationContext CreateCopy()
        {
            return this;
        }

        // Runs what was queued before this call; what those post in turn waits for the next frame.
        internal void Drain()
        {
            List<(SendOrPostCallback callback, object state)> batch;
            lock (gate)
            {
                batch = queue;
                queue = new List<(SendOrPostCallback, object)>();
            }
            foreach ((SendOrPostCallback callback, object state) in batch)
            {
                try
                {
                    callback(state);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        internal void Clear()
        {
            lock (gate)
            {
                queue.Clear();
            }
        }
    }
}
