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
        public override string ToString() => "ViewID " + m_id;
    }

    public struct NetworkPlayer
    {
    }

    public enum NetworkDisconnection { }
}
