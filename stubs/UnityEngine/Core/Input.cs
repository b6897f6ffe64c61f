// Stand-in of the Unity engine (UnityEngine): Input, whose state the host sets through HostInput
// (keys and mouse buttons pressed for a frame, the mouse position and wheel).
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        internal static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
        internal static float scroll;
        public static Vector3 mousePosition { get; internal set; }
        public static Vector2 mouseScrollDelta => new Vector2(0, scroll * 10);
        /// <summary>
        /// Always zero in this stub, where Unity reads the device's accelerometer.
        /// </summary>
        public static Vector3 acceleration => Vector3.zero;
        public static bool mousePresent => true;
        public static int touchCount => 0;
        /// <summary>
        /// Always empty in this stub; Unity gives the characters typed during the frame.
        /// </summary>
        public static string inputString => "";

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => up.Contains(key);
        public static bool GetMouseButton(int button) => held.Contains(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => down.Contains(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => up.Contains(KeyCode.Mouse0 + button);
        public static bool anyKey => held.Count > 0;
        public static bool anyKeyDown => down.Count > 0;
        /// <summary>
        /// Only the scroll wheel axis has a value here, and any other name gives 0. Unity reads the
        /// axes set up in its Input Manager and throws an ArgumentException for a name that is not
        /// set up.
        /// </summary>
        public static float GetAxis(string axisName) => axisName == "Mouse ScrollWheel" ? scroll : 0f;
        public static float GetAxisRaw(string axisName) => GetAxis(axisName);

        internal static void EndFrame()
        {
            up.Clear();
            foreach (var k in down) if (!HostInput.heldDown.Contains(k)) { held.Remove(k); up.Add(k); }
            down.Clear();
            scroll = 0;
        }
        internal static void Reset()
        {
            held.Clear(); down.Clear(); up.Clear(); HostInput.heldDown.Clear();
            scroll = 0; mousePosition = Vector3.zero;
        }
    }

    /// <summary>Not Unity: what the host uses to play the user's input into Input.</summary>
    public static class HostInput
    {
        internal static readonly HashSet<KeyCode> heldDown = new HashSet<KeyCode>();
        /// <summary>The key (or mouse button) goes down for the next frame and up after it.</summary>
        public static void Press(KeyCode key) { Input.down.Add(key); Input.held.Add(key); }
        /// <summary>The key stays held until Release.</summary>
        public static void Hold(KeyCode key) { Press(key); heldDown.Add(key); }
        public static void Release(KeyCode key) { heldDown.Remove(key); Input.held.Remove(key); Input.up.Add(key); }
        public static void MoveMouse(Vector3 position) => Input.mousePosition = position;
        public static void Scroll(float amount) => Input.scroll = amount;
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Exclaim = 33, Quote = 39, Plus = 43, Comma = 44, Minus = 45, Period = 46, Slash = 47,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        Colon = 58, Semicolon = 59, Less = 60, Equals = 61, Greater = 62, Question = 63, At = 64,
        LeftBracket = 91, Backslash = 92, RightBracket = 93, BackQuote = 96,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadPeriod = 266, KeypadDivide, KeypadMultiply, KeypadMinus, KeypadPlus, KeypadEnter, KeypadEquals,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6,
    }
}
