// Stand-in for the Unity engine's Light, LightShadows, RenderSettings, FogMode, QualitySettings, LightmapData,
// LightmapSettings and StaticBatchingUtility (UnityEngine), written for this game's scripts. Plain state only.
namespace UnityEngine
{
    public enum LightShadows { None = 0, Soft = 2 }

    public class Light : Behaviour
    {
        public LightShadows shadows = LightShadows.None;
        public float shadowStrength = 1f;
    }

    public enum FogMode { ExponentialSquared = 3 }

    public static class RenderSettings
    {
        public static bool fog { get; set; }
        public static Color fogColor { get; set; } = new Color(0.5f, 0.5f, 0.5f, 1f);
        public static FogMode fogMode { get; set; } = FogMode.ExponentialSquared;
        public static float fogDensity { get; set; } = 0.01f;
        public static float fogStartDistance { get; set; } = 0f;
        public static float fogEndDistance { get; set; } = 300f;
        public static Color ambientLight { get; set; } = new Color(0.2f, 0.2f, 0.2f, 1f);
        public static Material skybox { get; set; }
    }

    public static class QualitySettings
    {
        // Unity's quality levels run from 0 (Fastest) to 5 (Fantastic); a desktop build starts on 3 (Good).
        public static int GetQualityLevel() => 3;
    }

    public class LightmapData
    {
        public Texture2D lightmapFar;
    }

    public static class LightmapSettings
    {
        public static LightmapData[] lightmaps { get; set; } = new LightmapData[0];
    }

    public static class StaticBatchingUtility
    {
        public static void Combine(GameObject staticBatchRoot) { }
    }
}
