// Stand-in for the Unity engine: immediate-mode GUI. Nothing is rendered: each call writes what it
// draws as a text line of the current frame, and a button press comes from the host.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ScaleMode
    {
        StretchToFill,
        ScaleToFit,
    }

    public enum TextAnchor
    {
        UpperLeft,
        MiddleCenter,
    }

    public class GUIStyleState
    {
        public Color textColor;
    }

    public class GUIStyle
    {
        public string name;

        public TextAnchor alignment;

        public GUIStyle(string name)
        {
            this.name = name;
        }

        public GUIStyle(GUIStyle other)
        {
            name = other?.name;
            alignment = other?.alignment ?? TextAnchor.UpperLeft;
            normal.textColor = other?.normal.textColor ?? Color.black;
        }

        public GUIStyleState normal { get; } = new GUIStyleState();
    }

    public class GUISkin : Object
    {
        public GUIStyle FindStyle(string styleName)
        {
            return new GUIStyle(styleName);
        }
    }

    public static class GUI
    {
        internal static List<string> lines = new List<string>();

        private static List<string> drawing = new List<string>();

        internal static string pendingClick;

        private static string frameClick;

        /// <summary>True in the frame that the host clicked, whatever it clicked.</summary>
        internal static bool touched;

        internal static readonly Dictionary<string, string> pendingTyping = new Dictionary<string, string>();

        public static bool enabled { get; set; } = true;

        public static GUISkin skin { get; } = new GUISkin();

        internal static void Reset()
        {
            lines = new List<string>();
            drawing = new List<string>();
            pendingClick = null;
            frameClick = null;
            touched = false;
            pendingTyping.Clear();
            enabled = true;
        }

        internal static void BeginFrame()
        {
            drawing = new List<string>();
            frameClick = pendingClick;
            touched = pendingClick != null;
            pendingClick = null;
            enabled = true;
        }

        internal static void EndFrame()
        {
            lines = drawing;
            frameClick = null;
            touched = false;
            pendingTyping.Clear();
        }

        public static void Label(Rect position, string text)
        {
            Label(position, text, null);
        }

        public static void Label(Rect position, string text, GUIStyle style)
        {
            if (!string.IsNullOrEmpty(text))
            {
                drawing.Add(text);
            }
        }

        /// <summary>Draws "[text]"; true once in the frame that the host pressed it, while GUI is enabled.</summary>
        public static bool Button(Rect position, string text)
        {
            drawing.Add("[" + text + "]");
            return Pressed(text);
        }

        /// <summary>Draws "[x] text" or "[ ] text"; pressing it flips the value returned.</summary>
        public static bool Toggle(Rect position, bool value, string text)
        {
            drawing.Add((value ? "[x] " : "[ ] ") + text);
            return Pressed(text) ? !value : value;
        }

        private static bool Pressed(string text)
        {
            if (!enabled || frameClick == null || frameClick != text)
            {
                return false;
            }
            frameClick = null;
            return true;
        }

        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode)
        {
            drawing.Add("<" + (image ? image.name : "") + ">");
        }

        public static string TextArea(Rect position, string text)
        {
            drawing.Add(text);
            return text;
        }

        private static string nextControlName;

        public static void SetNextControlName(string name)
        {
            nextControlName = name;
        }

        /// <summary>
        /// Draws "{name: text}" for the control named just before; returns what the host typed into
        /// that name, if anything.
        /// </summary>
        public static string TextField(Rect position, string text)
        {
            string id = nextControlName ?? "";
            nextControlName = null;
            if (pendingTyping.TryGetValue(id, out string typed))
            {
                text = typed;
            }
            drawing.Add("{" + id + ": " + text + "}");
            return text;
        }
    }

    public static class Input
    {
        /// <summary>True for button 0 while the frame's GUI is drawn, in a frame that the host clicked.</summary>
        public static bool GetMouseButtonUp(int button)
        {
            return button == 0 && GUI.touched;
        }
    }

    // Gizmos are editor drawing: nothing is drawn here.
    public static class Gizmos
    {
        public static Color color { get; set; }

        public static void DrawLine(Vector3 from, Vector3 to)
        {
        }

        public static void DrawCube(Vector3 center, Vector3 size)
        {
        }
    }
}
