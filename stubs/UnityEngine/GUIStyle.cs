// Stand-in for Unity's IMGUI styles and skin: plain settings holders that keep what the game sets.
using System;

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight }

    public enum ScaleMode { StretchToFill }

    public class GUIStyleState
    {
        public Color textColor = Color.white;
    }

    public class GUIStyle
    {
        public string name = "";
        public TextAnchor alignment;
        public int fontSize;
        public bool wordWrap;
        public GUIStyleState normal = new GUIStyleState();

        public GUIStyle() { }

        internal GUIStyle(string name, TextAnchor alignment, bool wordWrap)
        {
            this.name = name;
            this.alignment = alignment;
            this.wordWrap = wordWrap;
        }

        /// <summary>Height of the text at this style's font size, wrapped to the width when wordWrap is on.</summary>
        public float CalcHeight(GUIContent content, float width)
        {
            // The height is estimated from a fixed character width and line height, unlike Unity,
            // which measures the text with the style's font.
            int size = fontSize > 0 ? fontSize : 13;
            float charWidth = size * 0.55f, inner = Math.Max(width - 8f, charWidth);
            int lines = 0;
            foreach (string line in (content == null || content.text == null ? "" : content.text).Split('\n'))
                lines += wordWrap ? Math.Max(1, (int)Math.Ceiling(line.Length * charWidth / inner)) : 1;
            return lines * Mathf.Round(size * 1.2f) + 8f;
        }
    }

    public class GUISkin : Object
    {
        public GUIStyle label = new GUIStyle("label", TextAnchor.UpperLeft, true);
        public GUIStyle button = new GUIStyle("button", TextAnchor.MiddleCenter, false);
        public GUIStyle box = new GUIStyle("box", TextAnchor.UpperCenter, false);
        public GUIStyle window = new GUIStyle("window", TextAnchor.UpperCenter, false);
        public GUIStyle textField = new GUIStyle("textfield", TextAnchor.UpperLeft, false);
        public GUIStyle textArea = new GUIStyle("textarea", TextAnchor.UpperLeft, true);
        public GUIStyle horizontalSlider = new GUIStyle("horizontalslider", TextAnchor.UpperLeft, false);
    }

    public class GUIContent
    {
        public string text = "";

        public GUIContent() { }
        public GUIContent(string text) { this.text = text; }
    }
}
