// Stand-in for Unity's engine (not Unity's code): gizmo and immediate-mode GUI calls that keep state and draw nothing.
namespace UnityEngine
{
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;

        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

        /// <summary>
        /// Both draw calls do nothing here. Unity draws the cube in the Scene view using color and
        /// matrix.
        /// </summary>
        public static void DrawCube(Vector3 center, Vector3 size)
        {
        }

        public static void DrawWireCube(Vector3 center, Vector3 size)
        {
        }
    }

    public enum TextAnchor
    {
        UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight
    }

    public class GUIContent
    {
        public GUIContent(string text) => this.text = text;

        public string text { get; set; }
    }

    public class GUIStyleState
    {
        public Texture2D background { get; set; }

        public Color textColor { get; set; }
    }

    public class GUIStyle
    {
        public GUIStyle()
        {
        }

        public GUIStyle(GUIStyle other)
        {
            fontSize = other.fontSize;
            alignment = other.alignment;
            normal.background = other.normal.background;
            normal.textColor = other.normal.textColor;
        }

        /// <summary>0 means the default size, 12.</summary>
        public int fontSize { get; set; }

        public TextAnchor alignment { get; set; }

        public GUIStyleState normal { get; set; } = new GUIStyleState();

        /// <summary>Estimated pixel size: half an em per character of the longest line, 1.25 em per line.</summary>
        public Vector2 CalcSize(GUIContent content)
        {
            var size = fontSize > 0 ? fontSize : 12;
            var lines = (content.text ?? "").Split('\n');
            var longest = 0;
            foreach (var line in lines)
            {
                longest = Mathf.Max(longest, line.Length);
            }
            return new Vector2(longest * size * 0.5f, lines.Length * size * 1.25f);
        }
    }

    public class GUISkin
    {
        public GUIStyle box { get; set; } = new GUIStyle();
    }

    public static class GUI
    {
        public static GUISkin skin { get; set; } = new GUISkin();

        /// <summary>
        /// Draws nothing, unlike Unity's GUI.Box, which draws the box during OnGUI.
        /// </summary>
        public static void Box(Rect position, GUIContent content, GUIStyle style)
        {
        }
    }
}
