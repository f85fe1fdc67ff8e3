// Stand-in for Unity's immediate-mode GUI (OnGUI): event passes, controls that answer queued clicks and values,
// and a record of the controls drawn in the last Repaint for the start program.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace UnityEngine
{
    public enum EventType { MouseDown = 0, MouseUp = 1, KeyDown = 4, KeyUp = 5, Repaint = 7, Layout = 8, Used = 12 }

    [Flags]
    public enum EventModifiers { None = 0, Shift = 1 }

    public class Event
    {
        public static Event current { get; set; } = new Event { type = EventType.Layout };
        public EventType type;
        public int button;
        public KeyCode keyCode;
        public char character;
        public Vector2 mousePosition;
        public EventModifiers modifiers;

        public void Use() { type = EventType.Used; }
    }

    public static class GUIRecord
    {
        /// <summary>A control drawn in a Repaint pass, numbered from 1 in drawing order.</summary>
        public class Control
        {
            public int index;
            public string kind, text, name, value;
            public bool enabled;
            public Color color, backgroundColor, textColor;

            public override string ToString()
            {
                string s = kind + " \"" + (text ?? "").Replace("\n", "\\n") + "\"";
                if (name != null) s += " name=" + name;
                if (name != null && name == focused) s += " focused";
                if (value != null) s += " value=" + value;
                if (!enabled) s += " disabled";
                if (color != Color.white) s += " color=" + color;
                if (backgroundColor != Color.white) s += " background=" + backgroundColor;
                if (textColor != Color.white) s += " textColor=" + textColor;
                return s;
            }
        }

        class Click
        {
            public string target;
            public int button;
        }

        static readonly List<Click> clicks = new List<Click>();
        static readonly Dictionary<string, string> sets = new Dictionary<string, string>();
        internal static List<Control> lastFrame = new List<Control>();
        static List<Control> drawing;
        static Click click;
        static bool setting, modalShown, modalBefore;
        static int modalDepth;
        static int counter;
        internal static string nextName;
        internal static string focused = "";

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Init()
        {
            Runtime.GUIStep += Step;
            Runtime.OnReset += Reset;
        }

        internal static void QueueClick(string target, int button) { clicks.Add(new Click { target = target ?? "", button = button }); }
        internal static void QueueSet(string target, string value) { sets[target ?? ""] = value ?? ""; }

        static void Reset()
        {
            clicks.Clear();
            sets.Clear();
            lastFrame = new List<Control>();
            drawing = null;
            click = null;
            setting = modalShown = modalBefore = false;
            modalDepth = 0;
            counter = 0;
            nextName = null;
            focused = "";
            Event.current = new Event { type = EventType.Layout };
            GUI.ResetSkin();
        }

        static void Step()
        {
            List<MonoBehaviour> scripts = Runtime.LiveBehaviours().Where(b => Runtime.HasMethod(b, "OnGUI")).ToList();
            // A modal window shown in the last Repaint takes the input of this frame from every other control.
            modalBefore = modalShown;
            modalShown = false;
            setting = sets.Count > 0;
            if (setting && clicks.Count == 0) clicks.Add(new Click { button = 0 });
            foreach (Click c in clicks.ToList())
            {
                click = c.target != null ? c : null;
                // A queued click runs as one MouseUp pass with no MouseDown before it, and buttons
                // are matched by label or number rather than by mouse position as in Unity.
                Pass(scripts, new Event { type = EventType.MouseUp, button = c.button });
            }
            clicks.Clear();
            click = null;
            foreach (KeyCode k in Input.keysDownThisFrame.ToList())
            {
                Pass(scripts, new Event { type = EventType.KeyDown, keyCode = k, character = Character(k) });
                // Each key gives its KeyDown and KeyUp events in the same frame, whereas Unity
                // sends KeyUp only when the key is released.
                Pass(scripts, new Event { type = EventType.KeyUp, keyCode = k });
            }
            Pass(scripts, new Event { type = EventType.Layout });
            drawing = new List<Control>();
            Pass(scripts, new Event { type = EventType.Repaint });
            lastFrame = drawing;
            drawing = null;
            sets.Clear();
            setting = false;
        }

        static void Pass(List<MonoBehaviour> scripts, Event e)
        {
            e.mousePosition = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);
            if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)) e.modifiers = EventModifiers.Shift;
            Event.current = e;
            counter = 0;
            foreach (MonoBehaviour b in scripts)
            {
                if (!b.live || b.destroyed) continue;
                GUI.ResetState();
                Runtime.Invoke(b, "OnGUI", new object[0]);
            }
        }

        static char Character(KeyCode k)
        {
            string n = k.ToString();
            // Letters stay lower case even with Shift held, and punctuation keys give no
            // character, unlike Unity's Event.character, which carries the typed character.
            if (n.Length == 1) return char.ToLowerInvariant(n[0]);
            if (n.Length == 6 && n.StartsWith("Alpha")) return n[5];
            if (n.Length == 7 && n.StartsWith("Keypad") && char.IsDigit(n[6])) return n[6];
            switch (n)
            {
                case "Space": return ' ';
                case "Return": case "KeypadEnter": return '\n';
                case "Tab": return '\t';
            }
            return '\0';
        }

        /// <summary>Numbers a control in this pass (and records it in a Repaint); named controls take SetNextControlName.</summary>
        internal static Control Draw(string kind, string text, GUIStyle style, bool named)
        {
            var c = new Control
            {
                index = ++counter, kind = kind, text = text ?? "", enabled = GUI.enabled,
                color = GUI.color * GUI.contentColor, backgroundColor = GUI.color * GUI.backgroundColor,
                textColor = style != null ? style.normal.textColor : Color.white
            };
            if (named)
            {
                c.name = nextName;
                nextName = null;
            }
            if (drawing != null) drawing.Add(c);
            return c;
        }

        static bool Blocked(Control c) { return !c.enabled || (modalBefore && modalDepth == 0); }

        /// <summary>True once, in the MouseUp pass, for the first enabled control the queued click names
        /// (by its label, with line breaks written \n as the dump shows them, or by #N).</summary>
        internal static bool Clicked(Control c)
        {
            if (click == null || Blocked(c) || Event.current.type != EventType.MouseUp) return false;
            if (click.target != c.text && click.target != c.text.Replace("\n", "\\n") && click.target != "#" + c.index) return false;
            click = null;
            Event.current.Use();
            return true;
        }

        internal static void BeginModal()
        {
            modalDepth++;
            if (Event.current.type == EventType.Repaint) modalShown = true;
        }

        internal static void EndModal() { modalDepth--; }

        /// <summary>The value a guiset gave this control (by control name or #N), for every pass of that frame.</summary>
        internal static bool Set(Control c, out string value)
        {
            value = null;
            if (!setting || Blocked(c)) return false;
            return (c.name != null && sets.TryGetValue(c.name, out value)) || sets.TryGetValue("#" + c.index, out value);
        }
    }

    public static class GUI
    {
        public delegate void WindowFunction(int id);

        static GUISkin defaultSkin = new GUISkin();
        static GUISkin _skin;
        public static bool enabled = true;
        public static Color color = Color.white;
        public static Color backgroundColor = Color.white;
        public static Color contentColor = Color.white;
        public static Matrix4x4 matrix = Matrix4x4.identity;
        /// <summary>
        /// Not used to order scripts here: every pass runs them in the order of the list Step
        /// builds, while in Unity depth decides that order.
        /// </summary>
        public static int depth;
        /// <summary>
        /// Read-only in this stub, whereas Unity also lets code assign GUI.skin.
        /// </summary>
        public static GUISkin skin { get { return _skin ?? defaultSkin; } }

        // ---- for the start program ----
        /// <summary>What the last Repaint drew, numbered from 1.</summary>
        public static IReadOnlyList<GUIRecord.Control> lastFrame { get { return GUIRecord.lastFrame; } }
        /// <summary>The button with that label, or "#N", is clicked with that mouse button in the next OnGUI.</summary>
        public static void QueueClick(string labelOrIndex, int button) { GUIRecord.QueueClick(labelOrIndex, button); }
        /// <summary>The text field, password field, text area or slider with that control name, or "#N", holds VALUE in the next OnGUI.</summary>
        public static void QueueSet(string nameOrIndex, string value) { GUIRecord.QueueSet(nameOrIndex, value); }

        internal static void ResetState()
        {
            enabled = true;
            color = backgroundColor = contentColor = Color.white;
            matrix = Matrix4x4.identity;
            _skin = null;
            depth = 0;
            GUIRecord.nextName = null;
        }

        internal static void ResetSkin()
        {
            defaultSkin = new GUISkin();
            ResetState();
        }

        // ---- static content ----
        public static void Label(Rect position, string text) { Label(position, new GUIContent(text), skin.label); }
        public static void Label(Rect position, string text, GUIStyle style) { Label(position, new GUIContent(text), style); }
        public static void Label(Rect position, GUIContent content, GUIStyle style) { GUIRecord.Draw("label", content.text, style, false); }

        public static void Box(Rect position, string text) { Box(position, new GUIContent(text), skin.box); }
        public static void Box(Rect position, string text, GUIStyle style) { Box(position, new GUIContent(text), style); }
        public static void Box(Rect position, GUIContent content, GUIStyle style) { GUIRecord.Draw("box", content.text, style, false); }

        public static void DrawTexture(Rect position, Texture image) { DrawTexture(position, image, ScaleMode.StretchToFill); }
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode) { GUIRecord.Draw("texture", image ? image.name : "", null, false); }

        // ---- buttons ----
        public static bool Button(Rect position, string text) { return Button(position, new GUIContent(text), skin.button); }
        public static bool Button(Rect position, GUIContent content, GUIStyle style)
        {
            return GUIRecord.Clicked(GUIRecord.Draw("button", content.text, style, true));
        }

        // ---- sliders ----
        public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue)
        {
            return Slider(value, leftValue, rightValue, skin.horizontalSlider);
        }

        static float Slider(float value, float a, float b, GUIStyle style)
        {
            GUIRecord.Control c = GUIRecord.Draw("slider", "", style, true);
            // The slider never moves by mouse dragging; only a queued set changes its value,
            // clamped to the range, unlike Unity.
            if (GUIRecord.Set(c, out string s) && float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out float v))
                value = Mathf.Clamp(v, Math.Min(a, b), Math.Max(a, b));
            c.value = value.ToString(CultureInfo.InvariantCulture);
            return value;
        }

        // ---- text ----
        public static string TextField(Rect position, string text, int maxLength) { return Text("textfield", text, maxLength, '\0', skin.textField); }
        public static string PasswordField(Rect position, string password, char maskChar) { return Text("password", password, -1, maskChar, skin.textField); }
        public static string PasswordField(Rect position, string password, char maskChar, int maxLength) { return Text("password", password, maxLength, maskChar, skin.textField); }
        public static string TextArea(Rect position, string text) { return Text("textarea", text, -1, '\0', skin.textArea); }

        static string Text(string kind, string text, int maxLength, char mask, GUIStyle style)
        {
            if (text == null) text = "";
            GUIRecord.Control c = GUIRecord.Draw(kind, "", style, true);
            // Key events never edit the text here; only a queued set replaces it, while Unity
            // types into the focused field.
            if (GUIRecord.Set(c, out string s)) text = s;
            if (maxLength >= 0 && text.Length > maxLength) text = text.Substring(0, maxLength);
            c.text = mask != '\0' ? new string(mask, text.Length) : text;
            return text;
        }

        // ---- windows, groups, scroll views ----
        public static Rect ModalWindow(int id, Rect clientRect, WindowFunction func, string text) { return DoWindow(id, clientRect, func, text, true); }

        static Rect DoWindow(int id, Rect clientRect, WindowFunction func, string text, bool modal = false)
        {
            GUIRecord.Draw("window", text, skin.window, false);
            if (modal) GUIRecord.BeginModal();
            bool e = enabled;
            Color c = color, bg = backgroundColor, ct = contentColor;
            Matrix4x4 m = matrix;
            try { func(id); }
            finally
            {
                if (modal) GUIRecord.EndModal();
                enabled = e; color = c; backgroundColor = bg; contentColor = ct; matrix = m;
            }
            return clientRect;
        }

        /// <summary>
        /// Does nothing here, whereas in Unity it makes the window the active one and brings it to
        /// the front.
        /// </summary>
        public static void FocusWindow(int windowID) { }

        /// <summary>
        /// Groups do nothing here, so the controls inside get none of the clipping or offset that
        /// Unity applies.
        /// </summary>
        public static void BeginGroup(Rect position) { }
        public static void BeginGroup(Rect position, string text) { }
        public static void EndGroup() { }

        /// <summary>
        /// Returns the position it is given, so the view never scrolls, whereas Unity returns the
        /// position after the user scrolls.
        /// </summary>
        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect) { return scrollPosition; }
        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect, bool alwaysShowHorizontal, bool alwaysShowVertical) { return scrollPosition; }
        public static void EndScrollView() { }

        // ---- focus ----
        public static void SetNextControlName(string name) { GUIRecord.nextName = name; }
        public static string GetNameOfFocusedControl() { return GUIRecord.focused; }
        /// <summary>
        /// Focus changes only through this call; clicking or tabbing to a field does not move it as
        /// it does in Unity.
        /// </summary>
        public static void FocusControl(string name) { GUIRecord.focused = name ?? ""; }
    }

    public static class GUIUtility
    {
        public static void RotateAroundPivot(float angle, Vector2 pivotPoint)
        {
            Vector3 p = new Vector3(pivotPoint.x, pivotPoint.y, 0f);
            GUI.matrix = Matrix4x4.TRS(p, Quaternion.Euler(0f, 0f, angle), Vector3.one) * Matrix4x4.Translate(-p) * GUI.matrix;
        }
    }
}
