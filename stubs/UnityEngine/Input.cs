// Stand-in for the Unity engine: legacy Input (state set by the host; Down edges last one frame).
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
        public float pressure { get; set; }
        public float maximumPossiblePressure { get; set; }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        BackQuote = 96, A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        KeypadEnter = 271, UpArrow = 273, DownArrow, RightArrow, LeftArrow, RightShift = 303, LeftShift = 304,
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>(), lastKeys = new HashSet<KeyCode>();
        static readonly bool[] buttons = new bool[7], lastButtons = new bool[7];
        static Touch[] touchList = new Touch[0];

        public static Vector3 mousePosition { get; private set; }
        public static Vector2 mouseScrollDelta { get; private set; }
        public static bool multiTouchEnabled { get; set; } = true;
        /// <summary>
        /// Always false here; in Unity this reports whether the device supports touch pressure.
        /// </summary>
        public static bool touchPressureSupported => false;
        public static int touchCount => touchList.Length;
        public static Touch[] touches => (Touch[])touchList.Clone();
        public static Touch GetTouch(int index) => touchList[index];

        public static bool GetKey(KeyCode key) => keys.Contains(key);
        public static bool GetKeyDown(KeyCode key) => keys.Contains(key) && !lastKeys.Contains(key);
        public static bool GetMouseButton(int button) => buttons[button];
        public static bool GetMouseButtonDown(int button) => buttons[button] && !lastButtons[button];

        public static void SetMousePosition(Vector3 position) => mousePosition = position;
        public static void SetMouseButton(int button, bool down) => buttons[button] = down;
        public static void SetKey(KeyCode key, bool down) { if (down) keys.Add(key); else keys.Remove(key); }
        public static void SetTouches(params Touch[] touches) => touchList = touches ?? new Touch[0];
        public static void SetScroll(Vector2 delta) => mouseScrollDelta = delta;

        internal static void Roll()
        {
            lastKeys.Clear();
            lastKeys.UnionWith(keys);
            buttons.CopyTo(lastButtons, 0);
            mouseScrollDelta = default;
        }

        internal static void Reset()
        {
            keys.Clear();
            lastKeys.Clear();
            System.Array.Clear(buttons);
            System.Array.Clear(lastButtons);
            touchList = new Touch[0];
            mousePosition = default;
            mouseScrollDelta = default;
        }
    }
}
