// Stand-in for UnityEngine.Input (Unity engine): the legacy input polled in Update. There is no keyboard, mouse or touch
// screen; the host presses keys and buttons through the hooks below, and what it pressed lasts until the frame ends.
using System;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public static class Input
    {
        private static readonly object Gate = new object();
        private static readonly HashSet<KeyCode> KeysDown = new HashSet<KeyCode>();
        private static readonly HashSet<int> ButtonsDown = new HashSet<int>();
        private static Touch[] currentTouches = Array.Empty<Touch>();
        private static Vector3 pointer;

        static Input()
        {
            Player.FrameEnded += EndFrame;
        }

        public static Vector3 mousePosition
        {
            get
            {
                lock (Gate)
                {
                    return pointer;
                }
            }
        }

        public static Touch[] touches
        {
            get
            {
                lock (Gate)
                {
                    return (Touch[])currentTouches.Clone();
                }
            }
        }

        public static bool GetKeyDown(KeyCode key)
        {
            lock (Gate)
            {
                return KeysDown.Contains(key);
            }
        }

        public static bool GetMouseButtonDown(int button)
        {
            lock (Gate)
            {
                return ButtonsDown.Contains(button);
            }
        }

        // Host hook (not Unity API): the key reads as pressed this frame (GetKeyDown is true until the frame ends).
        public static void PressKey(KeyCode key)
        {
            lock (Gate)
            {
                KeysDown.Add(key);
            }
        }

        // Host hook (not Unity API): moves the pointer to a screen position and presses a mouse button there this frame
        // (0 = left); GetMouseButtonDown is true until the frame ends.
        public static void PressMouseButton(int button, Vector2 position)
        {
            lock (Gate)
            {
                pointer = position;
                ButtonsDown.Add(button);
            }
        }

        // Host hook (not Unity API): the fingers now on the screen, indexed by pointer id; they stay until replaced.
        public static void SetTouches(params Touch[] fingers)
        {
            lock (Gate)
            {
                currentTouches = fingers == null ? Array.Empty<Touch>() : (Touch[])fingers.Clone();
            }
        }

        private static void EndFrame()
        {
            lock (Gate)
            {
                KeysDown.Clear();
                ButtonsDown.Clear();
            }
        }
    }
}
