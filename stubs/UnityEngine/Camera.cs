// Stand-in for the Unity engine's Camera and Screen (UnityEngine), written for this game's scripts.
// Plain holders of their values: nothing is rendered.
namespace UnityEngine
{
    public enum ScreenOrientation { LandscapeLeft = 3, LandscapeRight = 4 }

    public static class Screen
    {
        public static int width => 1024;
        public static int height => 768;
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
        public static bool showCursor { get; set; } = true;
    }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public float orthographicSize = 5f;
        public float farClipPlane = 1000f;
        public int cullingMask = -1;

        public float aspect => (float)Screen.width / Screen.height;

        // The first enabled camera tagged MainCamera, else the first enabled camera.
        public static Camera main
        {
            get
            {
                Camera first = null;
                foreach (Object o in FindObjectsOfType(typeof(Camera)))
                {
                    Camera c = (Camera)o;
                    if (!c.enabled) continue;
                    if (c.CompareTag("MainCamera")) return c;
                    if (first == null) first = c;
                }
                return first;
            }
        }
    }
}
