// Stand-in for the Unity engine's immediate-mode GUI and editor gizmos: GUI, GUIStyle, GUIStyleState,
// Gizmos and GUITexture. Plain: nothing is drawn and no one clicks, so each control answers with the
// value it was given (a button is not pressed); the matrices and colours are kept.
namespace UnityEngine
{
    public class GUIStyleState
    {
        public Color textColor;
    }

    public class GUIStyle
    {
        public int fontSize;
        public GUIStyleState normal = new GUIStyleState();
    }

    public static class GUI
    {
        public static Matrix4x4 matrix = Matrix4x4.identity;

        public static void Label(Rect position, string text, GUIStyle style) { }

        public static void Box(Rect position, string text) { }

        public static bool Button(Rect position, string text)
        {
            return false;
        }

        public static bool Toggle(Rect position, bool value, string text)
        {
            return value;
        }

        public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue)
        {
            return value;
        }

        public static string TextField(Rect position, string text)
        {
            return text;
        }
    }

    public static class Gizmos
    {
        public static Color color = Color.white;
        public static Matrix4x4 matrix = Matrix4x4.identity;

        public static void DrawCube(Vector3 center, Vector3 size) { }
    }

    public class GUITexture : Behaviour
    {
        public Color color = new Color(0.5f, 0.5f, 0.5f, 0.5f);
    }
}
