// Stand-in for the Unity engine (UnityEngine), written for this game's scripts: puts the static state of the math and
// holder types (Random, Screen, Shader, RenderSettings, AudioListener, LightmapSettings, Gizmos, GUI) back to its
// start values, so that each EngineHost.Start begins the same way.
namespace UnityEngine
{
    internal static class HolderState
    {
        internal static void Reset()
        {
            Random.seed = 0;
            Screen.orientation = ScreenOrientation.LandscapeLeft;
            Screen.showCursor = true;
            Shader.globalMaximumLOD = int.MaxValue;
            RenderSettings.fog = false;
            RenderSettings.fogColor = new Color(0.5f, 0.5f, 0.5f, 1f);
            RenderSettings.fogMode = FogMode.ExponentialSquared;
            RenderSettings.fogDensity = 0.01f;
            RenderSettings.fogStartDistance = 0f;
            RenderSettings.fogEndDistance = 300f;
            RenderSettings.ambientLight = new Color(0.2f, 0.2f, 0.2f, 1f);
            RenderSettings.skybox = null;
            AudioListener.volume = 1f;
            LightmapSettings.lightmaps = new LightmapData[0];
            Gizmos.color = Color.white;
            GUI.EndFrame();
        }
    }
}
