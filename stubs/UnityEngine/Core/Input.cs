// Stand-in for UnityEngine.Input (Unity engine): the input device; the host or a test presses and releases keys
// through Engine, and the scripts read them; GetKeyDown/GetKeyUp hold for one frame.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        private static readonly HashSet<KeyCode> s_held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> s_down = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> s_up = new HashSet<KeyCode>();
        private static readonly List<Touch> s_touches = new List<Touch>();

        /// <summary>
        /// mousePosition can be set here, so the host or a test can move the pointer; in Unity it
        /// is read-only and comes from the device.
        /// </summary>
        public static Vector3 mousePosition { get; set; }

        public static int touchCount => s_touches.Count;

        public static bool GetKey(KeyCode key) => s_held.Contains(key);

        public static bool GetKeyDown(KeyCode key) => s_down.Contains(key);

        public static bool GetKeyUp(KeyCode key) => s_up.Contains(key);

        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);

        public static Touch GetTouch(int index) => s_touches[index];

        internal static void Press(KeyCode key)
        {
            if (s_held.Add(key))
            {
                s_down.Add(key);
            }
        }

        internal static void Release(KeyCode key)
        {
            if (s_held.Remove(key))
            {
                s_up.Add(key);
            }
        }

        internal static void EndFrame()
        {
            s_down.Clear();
            s_up.Clear();
        }

        internal static void ResetDevice()
        {
            s_held.Clear();
            s_down.Clear();
            s_up.Clear();
            s_touches.Clear();
            mousePosition = Vector3.zero;
        }
    }

    public struct Touch
    {
        public Vector2 position { get; set; }

        public TouchPhase phase { get; set; }
    }

    /// <summary>
    /// Only Began exists here; Unity also has Moved, Stationary, Ended and Canceled.
    /// </summary>
    public enum TouchPhase
    {
        Began
    }

    public enum KeyCode
    {
        None = 0,
        Return = 13,
        Escape = 27,
        Space = 32,
        A = 97, B, C, D, E, F,
        R = 114, S,
        W = 119, X,
        KeypadEnter = 271,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        F2 = 283,
        F9 = 290, F10,
        Mouse0 = 323
    }
}
