// Stand-in for Unity's input (UnityEngine.Input, Touch, TouchPhase, KeyCode). No device is read:
// a host program or a test sets the keys and touches through the Set* hooks below; the device lies
// flat (no tilt).
// A key pressed with SetKey is held until it is released with SetKey.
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
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>();
        static Touch[] s_Touches = new Touch[0];

        public static bool multiTouchEnabled = true;

        #region Keys

        public static bool GetKey(KeyCode key) { return s_Held.Contains(key); }

        // Test hook: presses (true) or releases (false) a key.
        public static void SetKey(KeyCode key, bool down)
        {
            if (down) s_Held.Add(key);
            else s_Held.Remove(key);
        }

        #endregion

        #region Touches, tilt

        public static Touch[] touches { get { return (Touch[])s_Touches.Clone(); } }

        // Test hook: the touches the screen reports from now on, until the next call.
        public static void SetTouches(params Touch[] touches)
        {
            s_Touches = touches != null ? (Touch[])touches.Clone() : new Touch[0];
        }

        public static Vector3 acceleration { get { return new Vector3(0f, 0f, 0f); } }

        #endregion

        #region Frame loop side

        internal static void Reset()
        {
            s_Held.Clear();
            s_Touches = new Touch[0];
            multiTouchEnabled = true;
        }

        #endregion
    }
}
