// Part of the UnityEngine stand-in (not a Unity type): runs the coroutines of MonoBehaviours, once a frame after the updates.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.StandIn
{
    internal static class Coroutines
    {
        private static readonly List<Coroutine> running = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine(owner, routine);
            running.Add(coroutine);
            Advance(coroutine);
            return coroutine;
        }

        internal static void Stop(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (Coroutine c in running)
            {
                if (c.owner == owner && !c.done && ReferenceEquals(c.routine, routine))
                {
                    c.Stop();
                }
            }
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (Coroutine c in running)
            {
                if (ReferenceEquals(c.owner, owner))
                {
                    c.Stop();
                }
            }
        }

        internal static void Clear()
        {
            running.Clear();
        }

        // The coroutines waiting for null, WaitForSeconds, another coroutine or an AsyncOperation.
        // A coroutine waiting for one that ends later in the same pass goes on in the same frame.
        internal static void RunFrame()
        {
            foreach (Coroutine c in running.ToArray())
            {
                if (!c.done && !(c.waitingFor is WaitForEndOfFrame) && IsReady(c))
                {
                    Advance(c);
                }
            }
            bool progressed = true;
            // There are at most ten passes, so in a longer chain of finished waits the rest resume
            // on later frames, whereas Unity resumes each waiting parent as soon as its child
            // ends.
            for (int pass = 0; progressed && pass < 10; pass++)
            {
                progressed = false;
                foreach (Coroutine c in running.ToArray())
                {
                    if (!c.done && c.waitingFor is Coroutine other && other.done)
                    {
                        Advance(c);
                        progressed = true;
                    }
                }
            }
            running.RemoveAll(c => c.done);
        }

        internal static void RunEndOfFrame()
        {
            foreach (Coroutine c in running.ToArray())
            {
                if (!c.done && c.waitingFor is WaitForEndOfFrame)
                {
                    Advance(c);
                }
            }
            running.RemoveAll(c => c.done);
        }

        private static bool IsReady(Coroutine c)
        {
            switch (c.waitingFor)
            {
                case WaitForSeconds _:
                    return c.lastStepFrame < Time.frameCount && Time.timeAsDouble >= c.resumeAt - 1e-9;
                case Coroutine other:
                    return other.done;
                case AsyncOperation operation:
                    return operation.isDone;
                default:
                    // Any other yielded value resumes on the next frame; in Unity a
                    // WaitForFixedUpdate waits for the next physics step instead.
                    return c.lastStepFrame < Time.frameCount;
            }
        }

        // Runs the coroutine up to its next wait; a yielded IEnumerator runs nested, its parent going on when it ends.
        private static void Advance(Coroutine c)
        {
            c.lastStepFrame = Time.frameCount;
            c.waitingFor = null;
            while (!c.done)
            {
                if (Object.IsNull(c.owner))
                {
                    c.Stop();
                    return;
                }
                if (c.stack.Count == 0)
                {
                    c.done = true;
                    return;
                }
                IEnumerator top = c.stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    c.Stop();
                    return;
                }
                if (c.done)
                {
                    return;
                }
                if (!moved)
                {
                    c.stack.Pop();
                    continue;
                }
                object yielded = top.Current;
                if (yielded is IEnumerator nested)
                {
                    c.stack.Push(nested);
                    continue;
                }
                c.waitingFor = yielded;
                if (yielded is WaitForSeconds wait)
                {
                    c.resumeAt = Time.timeAsDouble + wait.seconds;
                }
                return;
            }
        }
    }
}
