// Stand-in for the Unity engine's Behaviour (UnityEngine), written for this game's scripts.
namespace UnityEngine
{
    public class Behaviour : Component
    {
        internal bool m_enabled = true;
        public bool enabled
        {
            get => m_enabled;
            set
            {
                if (m_enabled == value) return;
                m_enabled = value;
                if (this is MonoBehaviour mb) EngineHost.EnabledChanged(mb);
            }
        }
    }
}
