// Stand-in for the engine's immediate-mode GUI. Nothing is rendered: during a Repaint each box,
// label and button is recorded, with its rect and text, for the host to print. Textures are
// blank placeholders.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum EventType { MouseDown, MouseUp, MouseDrag, Repaint, Used }
    public enum FontStyle { Normal, Bold }
    public enum TextAnchor { MiddleLeft, MiddleCenter }
    public enum TextureFormat { RGBA32 }
    public enum FilterMode { Point, Bilinear }

    public class Event
    {
        public static Event current { get; set; }

        public EventType type { get; set; }
        // Counted from the top-left corner of the screen.
        public Vector2 mousePosition { get; set; }

        public void Use() { type = EventType.Used; }
    }

    public class GUIContent
    {
        public string text = "";

        public static GUIContent none { get { return new GUIContent(); } }
    }

    public class Texture2D : Object
    {
        public FilterMode filterMode { get; set; }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) { }

        public void SetPixel(int x, int y, Color color) { }
        public void Apply() { }
    }

    public class GUIStyleState
    {
        public Texture2D background { get; set; }
        public Color textColor { get; set; }
    }

    public class GUIStyle
    {
        public GUIStyleState normal { get; } = new GUIStyleState();
        public GUIStyleState hover { get; } = new GUIStyleState();
        public GUIStyleState active { get; } = new GUIStyleState();
        public RectOffset border { get; set; }
        public RectOffset padding { get; set; }
        public RectOffset margin { get; set; }
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public bool richText { get; set; }
        public bool wordWrap { get; set; }
    }

    public static class GUI
    {
        // What the last Repaint drew, one line a control, in order.
        public static readonly List<string> drawn = new List<string>();
        // The button a press went down on; a release over the same button clicks it.
        static Rect? pressed;

        public static void Box(Rect position, GUIContent content, GUIStyle style) { Record("box", position, content.text); }
        public static void Label(Rect position, string text, GUIStyle style) { Record("label", position, text); }

        public static bool Button(Rect position, string text, GUIStyle style)
        {
            Record("button", position, text);
            Event e = Event.current;
            if (e == null || !position.Contains(e.mousePosition)) return false;
            if (e.type == EventType.MouseDown)
            {
                pressed = position;
                e.Use();
            }
            else if (e.type == EventType.MouseUp && pressed.Equals(position))
            {
                pressed = null;
                e.Use();
                return true;
            }
            return false;
        }

        static void Record(string kind, Rect position, string text)
        {
            if (Event.current != null && Event.current.type == EventType.Repaint)
                drawn.Add(kind + " " + position + " " + text.Replace("\n", "\\n"));
        }
    }
}
