using UnityEngine;

/// <summary>
/// The network prefab of the game's Resources ("Network/UDPNetwork"), built in code in its
/// plainest form: the UDP link and the race messages on one object.
/// </summary>
public static class NetworkPrefabs
{
	public static GameObject CreateUDPNetwork()
	{
		using(EngineHost.PrefabScope())
		{
			GameObject network = new GameObject("UDPNetwork");
			network.AddComponent<UDPConnection>();
			network.AddComponent<NetRcpMsg>();
			return network;
		}
	}
}
