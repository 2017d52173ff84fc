// Stand-in for UnityEngine.Input (Unity engine): the legacy input polled in Update. There is no keyboard, mouse or touch
// screen; the host presses keys and the pointer through the hooks below. A key or a pointer press reads as down for the
// frame it happens in, as Unity's GetKeyDown and GetMouseButtonDown do; the pointer stays where it was last pressed.
using System;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public static class Input
    {
        private static readonly object Gate = new object();
        private static readonly HashSet<KeyCode> KeysDown = new HashSet<KeyCode>();
        private static bool mouseDown;
        private static Vector3 pointer = Vector3.zero;

        static Input()
        {
            Player.FrameEnded += EndFrame;
        }

        // Where the host last pressed the pointer (the origin until then).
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

        // No touch screen: no finger is down.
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
            lock (Gate)
            {
                return button == 0 && mouseDown;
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

        // Host hook (not Unity API): the pointer moves to the position and button 0 is pressed this frame.
        public static void PressPointer(Vector2 position)
        {
            lock (Gate)
            {
                pointer = position;
                mouseDown = true;
            }
        }

        private static void EndFrame()
        {
            lock (Gate)
            {
                KeysDown.Clear();
                mouseDown = false;
            }
        }
    }
}
