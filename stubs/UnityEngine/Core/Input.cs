// Stand-in for UnityEngine.Input (Unity engine): keyboard and mouse state for the current frame, fed by HostInput between frames.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        internal static readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> s_Down = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> s_Up = new HashSet<KeyCode>();
        private static readonly bool[] s_MouseWanted = new bool[3];
        private static readonly bool[] s_Mouse = new bool[3];
        private static readonly bool[] s_MouseDown = new bool[3];
        private static readonly bool[] s_MouseUp = new bool[3];

        public static Vector3 mousePosition { get; internal set; }
        public static Vector2 mouseScrollDelta { get; internal set; }
        /// <summary>
        /// mousePresent, touchSupported and touchCount are fixed in this stub, while Unity reports
        /// the devices actually present and the current touches.
        /// </summary>
        public static bool mousePresent => true;
        public static bool touchSupported => false;
        public static int touchCount => 0;
        public static string inputString { get; internal set; } = "";
        public static bool multiTouchEnabled { get; set; }

        public static bool anyKey
        {
            get
            {
                if (s_Held.Count > 0) return true;
                foreach (var b in s_Mouse) if (b) return true;
                return false;
            }
        }

        public static bool anyKeyDown
        {
            get
            {
                if (s_Down.Count > 0) return true;
                foreach (var b in s_MouseDown) if (b) return true;
                return false;
            }
        }

        public static bool GetKey(KeyCode key) => s_Held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => s_Down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => s_Up.Contains(key);

        public static bool GetMouseButton(int button) => button >= 0 && button < 3 && s_Mouse[button];
        public static bool GetMouseButtonDown(int button) => button >= 0 && button < 3 && s_MouseDown[button];
        public static bool GetMouseButtonUp(int button) => button >= 0 && button < 3 && s_MouseUp[button];

        /// <summary>
        /// Only the axis named "Mouse ScrollWheel" gives a value in this stub, and every other name
        /// gives 0; Unity reads axes defined in the Input Manager and throws an ArgumentException
        /// for a name that is not defined.
        /// </summary>
        public static float GetAxis(string axisName) => axisName == "Mouse ScrollWheel" ? mouseScrollDelta.y * 0.1f : 0f;
        public static float GetAxisRaw(string axisName) => GetAxis(axisName);

        internal static void SetMouseButton(int button, bool pressed)
        {
            if (button >= 0 && button < 3) s_MouseWanted[button] = pressed;
        }

        internal static void BeginFrame()
        {
            HostInput.ApplyQueued();
            for (int i = 0; i < 3; i++)
            {
                s_MouseDown[i] = s_MouseWanted[i] && !s_Mouse[i];
                s_MouseUp[i] = !s_MouseWanted[i] && s_Mouse[i];
                s_Mouse[i] = s_MouseWanted[i];
            }
        }

        internal static void EndFrame()
        {
            s_Up.Clear();
            // A tapped key is released on the next frame.
            foreach (var k in s_Down) { s_Held.Remove(k); s_Up.Add(k); }
            s_Down.Clear();
            mouseScrollDelta = Vector2.zero;
            inputString = "";
        }
    }

    // Fed by the host between frames: key taps, mouse position and buttons, scrolling.
    public static class HostInput
    {
        private static readonly Queue<KeyCode> s_Taps = new Queue<KeyCode>();

        // The key reads as held and down during the next frame, and as up in the frame after.
        public static void TapKey(KeyCode key)
        {
            lock (s_Taps) s_Taps.Enqueue(key);
        }

        public static void SetMousePosition(Vector2 position) => Input.mousePosition = new Vector3(position.x, position.y, 0f);
        public static void SetMouseButton(int button, bool pressed) => Input.SetMouseButton(button, pressed);
        public static void Scroll(Vector2 delta) => Input.mouseScrollDelta += delta;

        internal static void ApplyQueued()
        {
            lock (s_Taps)
                while (s_Taps.Count > 0)
                {
                    var k = s_Taps.Dequeue();
                    Input.s_Held.Add(k);
                    Input.s_Down.Add(k);
                    // In this stub, only keys from Space to Z add to inputString, each as the
                    // character with its key code, with no shift or keyboard layout applied;
                    // Unity's inputString holds the characters actually typed, including backspace
                    // and return.
                    if (k >= KeyCode.Space && k <= KeyCode.Z) Input.inputString += ((char)k).ToString();
                }
        }
    }

    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Clear = 12,
        Return = 13,
        Pause = 19,
        Escape = 27,
        Space = 32,
        Exclaim = 33,
        DoubleQuote = 34,
        Hash = 35,
        Dollar = 36,
        Ampersand = 38,
        Quote = 39,
        LeftParen = 40,
        RightParen = 41,
        Asterisk = 42,
        Plus = 43,
        Comma = 44,
        Minus = 45,
        Period = 46,
        Slash = 47,
        Alpha0 = 48, Alpha1 = 49, Alpha2 = 50, Alpha3 = 51, Alpha4 = 52, Alpha5 = 53, Alpha6 = 54, Alpha7 = 55, Alpha8 = 56, Alpha9 = 57,
        Colon = 58,
        Semicolon = 59,
        Less = 60,
        Equals = 61,
        Greater = 62,
        Question = 63,
        At = 64,
        LeftBracket = 91,
        Backslash = 92,
        RightBracket = 93,
        Caret = 94,
        Underscore = 95,
        BackQuote = 96,
        A = 97, B = 98, C = 99, D = 100, E = 101, F = 102, G = 103, H = 104, I = 105, J = 106, K = 107, L = 108, M = 109,
        N = 110, O = 111, P = 112, Q = 113, R = 114, S = 115, T = 116, U = 117, V = 118, W = 119, X = 120, Y = 121, Z = 122,
        Delete = 127,
        Keypad0 = 256, Keypad1 = 257, Keypad2 = 258, Keypad3 = 259, Keypad4 = 260, Keypad5 = 261, Keypad6 = 262, Keypad7 = 263, Keypad8 = 264, Keypad9 = 265,
        KeypadPeriod = 266,
        KeypadDivide = 267,
        KeypadMultiply = 268,
        KeypadMinus = 269,
        KeypadPlus = 270,
        KeypadEnter = 271,
        KeypadEquals = 272,
        UpArrow = 273,
        DownArrow = 274,
        RightArrow = 275,
        LeftArrow = 276,
        Insert = 277,
        Home = 278,
        End = 279,
        PageUp = 280,
        PageDown = 281,
        F1 = 282, F2 = 283, F3 = 284, F4 = 285, F5 = 286, F6 = 287, F7 = 288, F8 = 289, F9 = 290, F10 = 291, F11 = 292, F12 = 293,
        Numlock = 300,
        CapsLock = 301,
        ScrollLock = 302,
        RightShift = 303,
        LeftShift = 304,
        RightControl = 305,
        LeftControl = 306,
        RightAlt = 307,
        LeftAlt = 308,
        RightCommand = 309,
        LeftCommand = 310,
        Mouse0 = 323,
        Mouse1 = 324,
        Mouse2 = 325
    }
}
