// Stand-in for Unity's immediate-mode GUI (GUI, GUILayout, GUIStyle, GUISkin, GUILayoutOption,
// TextEditor): nothing is drawn and no control is pressed (no OnGUI that the app reaches draws one).

namespace UnityEngine
{
    public class GUIStyle
    {
        public GUIStyle() { }

        /// <summary>
        /// Only these three settings are copied, whereas Unity's copy constructor copies the whole
        /// style.
        /// </summary>
        public GUIStyle(GUIStyle other)
        {
            fontSize = other.fontSize;
            fontStyle = other.fontStyle;
            alignment = other.alignment;
        }

        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
    }

    public sealed class GUISkin : Object
    {
        public GUIStyle box { get; } = new GUIStyle();
        public GUIStyle label { get; } = new GUIStyle();
        public GUIStyle button { get; } = new GUIStyle();
        public GUIStyle textField { get; } = new GUIStyle();
        public GUIStyle verticalScrollbar { get; } = new GUIStyle();
    }

    public sealed class GUILayoutOption { }

    public static class GUI
    {
        public static GUISkin skin { get; set; } = new GUISkin();
        public static Color color { get; set; } = Color.white;
        public static Color contentColor { get; set; } = Color.white;
        public static bool enabled { get; set; } = true;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

        public static void Box(Rect position, string text) { }
    }

    public static class GUILayout
    {
        public static void Label(string text, params GUILayoutOption[] options) { }
        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) { }
        /// <summary>
        /// Buttons here always return false, whereas Unity's return true on the frame they are
        /// clicked, so no code guarded by a button ever runs.
        /// </summary>
        public static bool Button(string text, params GUILayoutOption[] options) { return false; }
        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) { return false; }
        public static bool RepeatButton(string text, GUIStyle style, params GUILayoutOption[] options) { return false; }
        /// <summary>
        /// The text comes back unchanged, and BeginScrollView returns its input, where Unity would
        /// apply the user's typing and scrolling.
        /// </summary>
        public static string TextField(string text, GUIStyle style, params GUILayoutOption[] options) { return text; }
        public static GUILayoutOption Width(float width) { return new GUILayoutOption(); }
        public static GUILayoutOption Height(float height) { return new GUILayoutOption(); }
        public static void Space(float pixels) { }
        public static void FlexibleSpace() { }
        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
        public static void BeginVertical(params GUILayoutOption[] options) { }
        public static void BeginVertical(GUIStyle style, params GUILayoutOption[] options) { }
        public static void EndVertical() { }
        public static void BeginArea(Rect screenRect, GUIStyle style) { }
        public static void EndArea() { }
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) { return scrollPosition; }
        public static void EndScrollView() { }
    }

    public class TextEditor
    {
        public string text { get; set; } = "";

        public void SelectAll() { }

        /// <summary>There is no clipboard: nothing here pastes.</summary>
        public void Copy() { }
    }
}
