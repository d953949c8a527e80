// Stand-in for the Unity engine's legacy networking types (UnityEngine): Network, NetworkViewID,
// NetworkPlayer, NetworkDisconnection; plain state only, no traffic. Written for this game's scripts.
namespace UnityEngine
{
    public static class Network
    {
        static int s_nextViewId;
        public static bool isServer { get; set; }
        public static bool isClient { get; set; }
        public static NetworkViewID AllocateViewID() => new NetworkViewID(++s_nextViewId);
        internal static void Reset() { isServer = false; isClient = false; s_nextViewId = 0; }
    }

    public struct NetworkViewID
    {
        readonly int m_id;
        internal NetworkViewID(int id) { m_id = id; }
        public static NetworkViewID unassigned => default;
        public static bool operator ==(NetworkViewID a, NetworkViewID b) => a.m_id == b.m_id;
        public static bool operator !=(NetworkViewID a, NetworkViewID b) => a.m_id != b.m_id;
        public override bool Equals(object o) => o is NetworkViewID v && v.m_id == m_id;
        public override int GetHashCode() => m_id;
        public override string ToString() => "ViewID " + m_id;
    }

    public struct NetworkPlayer
    {
        internal int m_index;
        public override string ToString() => m_index.ToString();
    }

    public enum NetworkDisconnection { LostConnection = 20, Disconnected = 19 }
}
