// Stand-in for UnityEngine.Input (Unity engine): the legacy input polled in Update. There is no keyboard, mouse or touch
// screen; the host presses keys through the hook below, and a pressed key lasts until the frame ends.
using System;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public static class Input
    {
        private static readonly object Gate = new object();
        private static readonly HashSet<KeyCode> KeysDown = new HashSet<KeyCode>();

        static Input()
        {
            Player.FrameEnded += EndFrame;
        }

        // No mouse and no touch screen: the pointer rests at the origin and no finger is down.
        public static Vector3 mousePosition => Vector3.zero;

        public static Touch[] touches => Array.Empty<Touch>();

        public static bool GetKeyDown(KeyCode key)
        {
            lock (Gate)
            {
                return KeysDown.Contains(key);
            }
        }

        public static bool GetMouseButtonDown(int button)
        {
            return false;
        }

        // Host hook (not Unity API): the key reads as pressed this frame (GetKeyDown is true until the frame ends).
        public static void PressKey(KeyCode key)
        {
            lock (Gate)
            {
                KeysDown.Add(key);
            }
        }

        private static void EndFrame()
        {
            lock (Gate)
            {
                KeysDown.Clear();
            }
        }
    }
}
