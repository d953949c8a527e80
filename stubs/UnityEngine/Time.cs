// Stand-in for the Unity engine's Time (UnityEngine), written for this game's scripts.
// A simulated clock: each frame is 1/60 s of real time, scaled by timeScale.
namespace UnityEngine
{
    public static class Time
    {
        internal static double m_time, m_fixedTime, m_levelLoadTime;
        internal static float m_deltaTime;
        internal static bool m_inFixed;
        internal static int m_frameCount;
        static float s_timeScale = 1f;

        public static float time => (float)(m_inFixed ? m_fixedTime : m_time);
        public static float deltaTime => m_inFixed ? fixedDeltaTime : m_deltaTime;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get => s_timeScale; set => s_timeScale = value < 0f ? 0f : value; }
        public static float realtimeSinceStartup => m_frameCount / 60f;
        public static float timeSinceLevelLoad => (float)((m_inFixed ? m_fixedTime : m_time) - m_levelLoadTime);

        internal static void Reset()
        {
            m_time = m_fixedTime = m_levelLoadTime = 0; m_deltaTime = 0f; m_inFixed = false; m_frameCount = 0;
            s_timeScale = 1f; fixedDeltaTime = 0.02f;
        }
    }
}
