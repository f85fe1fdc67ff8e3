// Stand-in for Unity's Input: keys, mouse, touches and the default axes, fed by the start program's commands.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public Vector2 position;
        public TouchPhase phase;
    }

    public static class Input
    {
        class Axis
        {
            public KeyCode[] negative, positive;
            public float sensitivity = 3f, value;
            public int Raw() { return (positive.Any(held.Contains) ? 1 : 0) - (negative.Any(held.Contains) ? 1 : 0); }
            public IEnumerable<KeyCode> Keys() { return negative.Concat(positive); }
        }

        /// <summary>
        /// Only these four default axes exist, so other Unity defaults such as Jump, Fire3, Submit
        /// or Cancel throw until DeclareAxis adds them.
        /// </summary>
        static readonly Dictionary<string, Axis> axes = new Dictionary<string, Axis>
        {
            { "Horizontal", new Axis { negative = new[] { KeyCode.LeftArrow, KeyCode.A }, positive = new[] { KeyCode.RightArrow, KeyCode.D } } },
            { "Vertical", new Axis { negative = new[] { KeyCode.DownArrow, KeyCode.S }, positive = new[] { KeyCode.UpArrow, KeyCode.W } } },
            { "Fire1", new Axis { negative = new KeyCode[0], positive = new[] { KeyCode.LeftControl, KeyCode.Mouse0 }, sensitivity = 1000f } },
            { "Fire2", new Axis { negative = new KeyCode[0], positive = new[] { KeyCode.LeftAlt, KeyCode.Mouse1 }, sensitivity = 1000f } },
        };
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
        static readonly List<(KeyCode key, bool down, bool tap)> queued = new List<(KeyCode, bool, bool)>();
        static readonly List<KeyCode> tapped = new List<KeyCode>();
        static readonly List<GameObject> clicks = new List<GameObject>();
        /// <summary>Keys (not mouse buttons) that went down in the current frame, for IMGUI.</summary>
        internal static readonly List<KeyCode> keysDownThisFrame = new List<KeyCode>();
        static Vector2? mouse;
        static Vector2 delta, queuedDelta;
        static float wheel, queuedWheel;
        static Touch[] touchList = new Touch[0];

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Init()
        {
            Runtime.BeforeFrame += BeforeFrame;
            Runtime.EndOfFrame += ClearEdges;
            Runtime.OnReset += Reset;
        }

        // ---- control by the start program and tests ----
        public static void PressKey(KeyCode k) { queued.Add((k, true, true)); }
        public static void SetKey(KeyCode k, bool isDown) { queued.Add((k, isDown, false)); }
        public static void SetMouseButton(int n, bool isDown) { SetKey(KeyCode.Mouse0 + n, isDown); }
        public static void MoveMouse(float dx, float dy) { queuedDelta += new Vector2(dx, dy); }
        public static void SetWheel(float d) { queuedWheel = d; }
        public static void SetTouches(params Touch[] touches) { touchList = touches ?? new Touch[0]; }
        public static void Click(GameObject go) { clicks.Add(go); }
        /// <summary>Declares a project axis driven by two keys, like an entry of Unity's input settings.</summary>
        public static void DeclareAxis(string name, KeyCode negative, KeyCode positive)
        {
            axes[name] = new Axis { negative = new[] { negative }, positive = new[] { positive } };
        }

        static void BeforeFrame()
        {
            foreach (KeyCode k in tapped) Apply(k, false);
            tapped.Clear();
            foreach (var q in queued.ToList())
            {
                Apply(q.key, q.down);
                if (q.tap) tapped.Add(q.key);
            }
            queued.Clear();
            if (queuedDelta != Vector2.zero) mouse = (Vector2)mousePosition + queuedDelta;
            delta = queuedDelta; queuedDelta = Vector2.zero;
            wheel = queuedWheel; queuedWheel = 0f;
            float dt = Time.unscaledDeltaTime;
            foreach (Axis a in axes.Values)
            {
                int raw = a.Raw();
                if (raw * a.value < 0f) a.value = 0f;
                a.value = Mathf.MoveTowards(a.value, raw, a.sensitivity * dt);
            }
            var sent = clicks.ToList();
            clicks.Clear();
            foreach (GameObject go in sent)
            {
                // A clicked object gets OnMouseEnter, OnMouseDown and OnMouseUp together in one
                // frame without a raycast, and no OnMouseUpAsButton or OnMouseExit as Unity would
                // send.
                Runtime.Send(go, "OnMouseEnter", new object[0], false);
                Runtime.Send(go, "OnMouseDown", new object[0], false);
                Runtime.Send(go, "OnMouseUp", new object[0], false);
            }
        }

        static void Apply(KeyCode k, bool isDown)
        {
            if (isDown && held.Add(k))
            {
                down.Add(k);
                if (k < KeyCode.Mouse0 || k > KeyCode.Mouse6) keysDownThisFrame.Add(k);
            }
            else if (!isDown && held.Remove(k)) up.Add(k);
        }

        static void ClearEdges()
        {
            down.Clear(); up.Clear(); keysDownThisFrame.Clear();
            delta = Vector2.zero; wheel = 0f;
        }

        static void Reset()
        {
            ClearEdges();
            held.Clear(); queued.Clear(); tapped.Clear(); clicks.Clear();
            mouse = null; queuedDelta = Vector2.zero; queuedWheel = 0f;
            touchList = new Touch[0];
            foreach (Axis a in axes.Values) a.value = 0f;
        }

        // ---- what the game reads ----
        public static bool GetKey(KeyCode key) { return held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }

        public static Vector3 mousePosition
        {
            // Until the mouse is moved this reads the screen centre, not a real cursor position as
            // in Unity.
            get { Vector2 m = mouse ?? new Vector2(Screen.width / 2f, Screen.height / 2f); return new Vector3(m.x, m.y, 0f); }
        }

        public static float GetAxis(string axisName)
        {
            switch (axisName)
            {
                case "Mouse X": return delta.x * 0.1f;
                case "Mouse Y": return delta.y * 0.1f;
                case "Mouse ScrollWheel": return wheel;
            }
            return Find(axisName, "Axis").value;
        }

        public static float GetAxisRaw(string axisName)
        {
            if (axisName.StartsWith("Mouse ")) return GetAxis(axisName);
            return Find(axisName, "Axis").Raw();
        }

        public static bool GetButton(string buttonName) { return Find(buttonName, "Button").Keys().Any(held.Contains); }
        public static bool GetButtonDown(string buttonName) { return Find(buttonName, "Button").Keys().Any(down.Contains); }
        public static bool GetButtonUp(string buttonName) { return Find(buttonName, "Button").Keys().Any(up.Contains); }

        static Axis Find(string name, string kind)
        {
            if (!axes.TryGetValue(name, out Axis a)) throw new ArgumentException("Input " + kind + " " + name + " is not setup.");
            return a;
        }

        public static int touchCount { get { return touchList.Length; } }
        public static Touch GetTouch(int index) { return touchList[index]; }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Exclaim = 33, DoubleQuote = 34, Hash = 35, Dollar = 36, Ampersand = 38, Quote = 39, LeftParen = 40, RightParen = 41,
        Asterisk = 42, Plus = 43, Comma = 44, Minus = 45, Period = 46, Slash = 47,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        Colon = 58, Semicolon = 59, Less = 60, Equals = 61, Greater = 62, Question = 63, At = 64,
        LeftBracket = 91, Backslash = 92, RightBracket = 93, Caret = 94, Underscore = 95, BackQuote = 96,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadPeriod = 266, KeypadDivide = 267, KeypadMultiply = 268, KeypadMinus = 269, KeypadPlus = 270,
        KeypadEnter = 271, KeypadEquals = 272,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
        Insert = 277, Home = 278, End = 279, PageUp = 280, PageDown = 281,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, F13, F14, F15,
        Numlock = 300, CapsLock = 301, ScrollLock = 302, RightShift = 303, LeftShift = 304,
        RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308,
        RightCommand = 309, RightApple = 309, LeftCommand = 310, LeftApple = 310, LeftWindows = 311, RightWindows = 312,
        AltGr = 313, Help = 315, Print = 316, SysReq = 317, Break = 318, Menu = 319,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6,
        JoystickButton0 = 330, JoystickButton1, JoystickButton2, JoystickButton3, JoystickButton4,
        JoystickButton5, JoystickButton6, JoystickButton7, JoystickButton8, JoystickButton9
    }
}
