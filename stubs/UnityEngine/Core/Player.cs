// Part of the UnityEngine stand-in (not a Unity type): the host hook that drives the simulated player loop. The host program
// and the tests call Step/Run to move frames; other stand-ins subscribe to FrameEnded.
using System;
using System.Collections.Generic;

namespace UnityEngine.StandIn
{
    public static class Player
    {
        // After the end-of-frame coroutines and the deferred destroys (per-frame input is cleared here).
        public static event Action FrameEnded;

        // The root GameObjects, in creation order (scene roots included).
        public static IReadOnlyList<GameObject> Roots => Engine.RootList.FindAll(go => !go.destroyed);

        // Makes the frame loop's SynchronizationContext current on the calling thread for good (the host's loop thread);
        // Step and the host actions make it current only while they run.
        public static void Install()
        {
            FrameSynchronizationContext.Instance.Install();
        }

        // One frame of 1/60 s: time moves; queued continuations run; scene operations finish; pending Starts, then Updates,
        // then coroutines, then end-of-frame coroutines; then deferred destroys.
        public static void Step()
        {
            FrameSynchronizationContext.Instance.Within(() =>
            {
                Time.AdvanceFrame();
                FrameSynchronizationContext.Instance.Drain();
                Engine.RunScheduled();
                Engine.RunStarts();
                Engine.RunUpdates();
                Coroutines.RunFrame();
                Coroutines.RunEndOfFrame();
                Engine.RunDestroys();
                Raise(FrameEnded);
                return true;
            });
        }

        // Steps as many frames as the given seconds of unscaled time take (at least one for a positive duration).
        public static void Run(float seconds)
        {
            int frames = (int)Math.Ceiling(seconds / Time.FrameSeconds - 1e-6);
            for (int i = 0; i < frames; i++)
            {
                Step();
            }
        }

        // Destroys every object without messages and resets time, scenes, coroutines and queued continuations (for tests).
        public static void Reset()
        {
            Engine.Reset();
            SceneManagement.SceneManager.Reset();
            FrameSynchronizationContext.Instance.Clear();
            Time.Reset();
        }

        private static void Raise(Action handlers)
        {
            if (handlers == null)
            {
                return;
            }
            foreach (Action handler in handlers.GetInvocationList())
            {
                try
                {
                    handler();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }
}
