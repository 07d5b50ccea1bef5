// Stand-in for Unity's immediate-mode GUI (GUI, GUILayout, GUIStyle, GUISkin, GUILayoutOption, FontStyle):
// nothing is drawn, but every label, button, text field, toggle and window an OnGUI pass asks for is recorded for the
// host (GUI.Drawn), and the host can click a button or toggle (GUI.Click) or type into a text field (GUI.Type).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum FontStyle { Normal = 0, Bold = 1, Italic = 2, BoldAndItalic = 3 }

    /// <summary>How a GUI element's text looks.</summary>
    public sealed partial class GUIStyle
    {
        public GUIStyle() { }

        public GUIStyle(GUIStyle other)
        {
            if (other == null) return;
            name = other.name;
            fontSize = other.fontSize;
            fontStyle = other.fontStyle;
            alignment = other.alignment;
        }

        public string name { get; set; } = "";
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
    }

    /// <summary>The styles GUI elements use by default.</summary>
    public sealed class GUISkin
    {
        public GUIStyle label { get; set; } = new GUIStyle { name = "label" };
    }

    /// <summary>A size rule for a GUILayout element (kept; nothing is laid out).</summary>
    public sealed class GUILayoutOption
    {
        internal readonly string m_rule;
        internal readonly object m_value;

        internal GUILayoutOption(string rule, object value)
        {
            m_rule = rule;
            m_value = value;
        }
    }

    public static partial class GUI
    {
        public delegate void WindowFunction(int id);

        /// <summary>One thing an OnGUI pass drew: its kind ("label", "button", "toggle", "textfield", "window"),
        /// its text, where (explicit rects only; layout elements have none), the window it is in, its value (a toggle's
        /// "on"/"off", a text field's text) and the GUI colour it was drawn with.</summary>
        public readonly struct Drawing
        {
            public Drawing(string kind, string text, Rect rect, string window, string value, Color color)
            {
                Kind = kind;
                Text = text;
                Rect = rect;
                Window = window;
                Value = value;
                Color = color;
            }

            public string Kind { get; }
            public string Text { get; }
            public Rect Rect { get; }
            public string Window { get; }
            public string Value { get; }
            public Color Color { get; }

            public override string ToString() => Kind + " \"" + Text + "\"" + (Value != null ? " = " + Value : "") + (Window != null ? " in \"" + Window + "\"" : "");
        }

        private static readonly List<Drawing> s_drawn = new List<Drawing>();
        private static int s_frame = -1;
        private static string s_window;
        private static readonly List<(string Text, int Frame)> s_clicks = new List<(string, int)>();
        private static readonly List<(string Current, string Typed, int Frame)> s_typing = new List<(string, string, int)>();

        public static Color color { get; set; } = Color.white;
        public static bool enabled { get; set; } = true;
        public static bool changed { get; set; }
        public static GUISkin skin { get; set; } = new GUISkin();

        // ---- host ----

        /// <summary>Host: what the OnGUI pass of the last frame drew, in order.</summary>
        public static IReadOnlyList<Drawing> Drawn => s_frame == Time.frameCount ? s_drawn.ToArray() : Array.Empty<Drawing>();

        /// <summary>Host: the next frame's first button or toggle showing this text is clicked (the request lapses after
        /// that frame).</summary>
        public static void Click(string text) => s_clicks.Add((text, Time.frameCount));

        /// <summary>Host: in the next frame, the first text field showing <paramref name="current"/> returns
        /// <paramref name="typed"/> instead, as if the player had typed it.</summary>
        public static void Type(string current, string typed) => s_typing.Add((current ?? "", typed ?? "", Time.frameCount));

        // ---- recording ----

        private static void BeginRecording()
        {
            int frame = Time.frameCount;
            if (s_frame == frame) return;
            s_frame = frame;
            s_drawn.Clear();
            s_clicks.RemoveAll(c => c.Frame < frame - 1);
            s_typing.RemoveAll(t => t.Frame < frame - 1);
        }

        internal static void Record(string kind, string text, Rect rect, string value = null)
        {
            BeginRecording();
            s_drawn.Add(new Drawing(kind, text ?? "", rect, s_window, value, color));
        }

        /// <summary>Whether the host clicked this text for this frame (the click is used up).</summary>
        internal static bool TakeClick(string text)
        {
            BeginRecording();
            if (!enabled) return false;
            int i = s_clicks.FindIndex(c => c.Text == text && c.Frame < s_frame);
            if (i < 0) return false;
            s_clicks.RemoveAt(i);
            changed = true;
            return true;
        }

        internal static string TakeTyping(string current)
        {
            BeginRecording();
            if (!enabled) return current;
            int i = s_typing.FindIndex(t => t.Current == (current ?? "") && t.Frame < s_frame);
            if (i < 0) return current;
            string typed = s_typing[i].Typed;
            s_typing.RemoveAt(i);
            changed = true;
            return typed;
        }

        internal static Rect RunWindow(int id, Rect clientRect, WindowFunction func, string text)
        {
            Record("window", text, clientRect);
            string outer = s_window;
            s_window = text ?? "";
            try
            {
                func?.Invoke(id);
            }
            finally
            {
                s_window = outer;
            }
            return clientRect;
        }

        internal static bool RunButton(string text, Rect rect)
        {
            bool clicked = TakeClick(text);
            Record("button", text, rect);
            return clicked;
        }

        internal static bool RunToggle(bool value, string text, Rect rect)
        {
            if (TakeClick(text)) value = !value;
            Record("toggle", text, rect, value ? "on" : "off");
            return value;
        }

        internal static string RunTextField(string text, Rect rect)
        {
            string result = TakeTyping(text);
            Record("textfield", "", rect, result);
            return result;
        }

        // ---- elements at explicit places ----

        public static void Label(Rect position, string text, GUIStyle style) => Record("label", text, position);

        /// <summary>Lets the player drag the window; no one drags here.</summary>
        public static void DragWindow() { }
    }

    /// <summary>GUI elements placed one after another; recorded without places.</summary>
    public static partial class GUILayout
    {
        public static GUILayoutOption Width(float width) => new GUILayoutOption("width", width);
        public static GUILayoutOption Height(float height) => new GUILayoutOption("height", height);
        public static GUILayoutOption ExpandWidth(bool expand) => new GUILayoutOption("expandWidth", expand);

        public static void Label(string text, params GUILayoutOption[] options) => GUI.Record("label", text, Rect.zero);
        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) => GUI.Record("label", text, Rect.zero);

        public static bool Button(string text, params GUILayoutOption[] options) => GUI.RunButton(text, Rect.zero);

        public static bool Toggle(bool value, string text, params GUILayoutOption[] options) => GUI.RunToggle(value, text, Rect.zero);

        public static string TextField(string text, params GUILayoutOption[] options) => GUI.RunTextField(text, Rect.zero);

        public static Rect Window(int id, Rect screenRect, GUI.WindowFunction func, string text, params GUILayoutOption[] options) =>
            GUI.RunWindow(id, screenRect, func, text);

        // Groups only arrange their contents; nothing to record.
        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }

        /// <summary>The scroll position stays where the caller has it: nobody scrolls here.</summary>
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) => scrollPosition;
        public static void EndScrollView() { }
    }
}
