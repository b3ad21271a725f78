// Stand-in for Unity's Input, Touch, TouchPhase and KeyCode (UnityEngine). Headless: no key, button or touch is
// down unless a test's own call sets one (SetKeyDown lasts until the end of the frame; mouse and touches until changed).
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0,
        Escape = 27,
    }

    public enum TouchPhase
    {
        Began = 0,
        Moved = 1,
        Stationary = 2,
        Ended = 3,
        Canceled = 4,
    }

    public struct Touch
    {
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> s_KeysDown = new HashSet<KeyCode>();
        static readonly bool[] s_MouseButtons = new bool[3];
        static Touch[] s_Touches = new Touch[0];

        public static bool multiTouchEnabled { get; set; } = true;

        public static Vector3 mousePosition { get; private set; }

        public static int touchCount => s_Touches.Length;

        public static Touch[] touches => (Touch[])s_Touches.Clone();

        public static bool GetKeyDown(KeyCode key) => s_KeysDown.Contains(key);

        public static bool GetMouseButton(int button) => s_MouseButtons[button];

        // Stand-in only: the key reads as pressed this frame.
        public static void SetKeyDown(KeyCode key) => s_KeysDown.Add(key);

        // Stand-in only: holds or releases a mouse button at a screen position.
        public static void SetMouseButton(int button, bool down, Vector3 position)
        {
            s_MouseButtons[button] = down;
            mousePosition = position;
        }

        // Stand-in only: the touches on the screen from now on (none to lift all fingers).
        public static void SetTouches(params Touch[] touches) => s_Touches = touches ?? new Touch[0];

        // Called by the player loop when a frame ends.
        internal static void EndFrame() => s_KeysDown.Clear();
    }
}
