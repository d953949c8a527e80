// Stand-in for the Unity engine's GUI, GUILayout, GL and Gizmos (UnityEngine), written for this game's scripts.
// Nothing is drawn. A button reports a press when the host called GUI.SimulatePress(label) before the frame;
// the labels of the buttons of the last frame are kept for the host's screen.
using System.Collections.Generic;

namespace UnityEngine
{
    public class GUI
    {
        static readonly HashSet<string> s_Pressed = new HashSet<string>();
        static List<string> s_Drawn = new List<string>(), s_LastDrawn = new List<string>();

        // Host: the labels of the buttons drawn during the last frame.
        public static IReadOnlyList<string> LastFrameButtons => s_LastDrawn;

        // Host: the button with this label is pressed during the next frame's OnGUI.
        public static void SimulatePress(string text) { if (text != null) s_Pressed.Add(text); }

        // Engine: called at the end of each frame.
        internal static void EndFrame()
        {
            s_Pressed.Clear();
            s_LastDrawn = s_Drawn;
            s_Drawn = new List<string>();
        }

        internal static bool DrawButton(string text)
        {
            s_Drawn.Add(text);
            return text != null && s_Pressed.Contains(text);
        }
    }

    public sealed class GUILayout
    {
        public static void BeginVertical() { }
        public static void EndVertical() { }
        public static bool Button(string text) => GUI.DrawButton(text);
    }

    public sealed class GL
    {
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor) { }
    }

    public sealed class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }
}
