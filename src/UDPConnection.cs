using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using UnityEngine;

/// <summary>
/// The game's UDP link between players on this machine (prefab "Network/UDPNetwork", with
/// NetRcpMsg). Host listens at the address of the PlayerPrefs setting "NetHost" (default
/// 127.0.0.1) and the port of "NetPort" (default 25000) and is player 0; Join sends "HELLO" there
/// and gets "WELCOME id". When a player has joined, the host sends "LOAD race" and both go to the
/// Loading scene; each one there sends "LOADED id", and once every player is in Loading each one
/// calls LevelLoader.NetworkLoadLevel. The host takes a "HELLO" only while it waits in the menu.
/// "BYE" from a known player tells that it left, and so does a player silent for SILENCE_TIMEOUT
/// seconds of a race (each car sends its place every frame). Messages are short text datagrams,
/// polled each frame without blocking: the host relays what a client sends to the other clients,
/// and hands every message to NetRcpMsg.
/// </summary>
public class UDPConnection : MonoBehaviour
{
	public const string DEFAULT_HOST = "127.0.0.1";
	public const int DEFAULT_PORT = 25000;
	public const int MAX_PLAYERS = 4;
	public const float SILENCE_TIMEOUT = 5f;

	private UdpClient m_Client;
	private IPEndPoint m_HostEndPoint;
	private List<IPEndPoint> m_Peers = new List<IPEndPoint>();
	// When each other player (the host, for a client) was last heard from.
	private Dictionary<IPEndPoint, float> m_HeardTime = new Dictionary<IPEndPoint, float>();

	// The race load: waiting in Loading for the other players' "LOADED".
	private bool m_bLoading;
	private bool m_bLoadedSent;
	private int m_nLoadedCount;

	public bool IsHost { get; private set; }
	public bool IsConnected { get; private set; }

	public static int Port
	{
		get { return PlayerPrefs.GetInt("NetPort", DEFAULT_PORT); }
	}

	public static IPAddress Address
	{
		get { return IPAddress.Parse(PlayerPrefs.GetString("NetHost", DEFAULT_HOST)); }
	}

	public void Host()
	{
		Disconnect();
		try
		{
			m_Client = new UdpClient(new IPEndPoint(Address, Port));
		}
		catch (SocketException e)
		{
			Debug.LogWarning("UDP host failed on port " + Port + ": " + e.Message);
			return;
		}
		IsHost = true;
		IsConnected = true;
		Network.isServer = true;

		GameContext context = GameSingleton.Instance.context;
		context.nNetPlayerId = 0;
		SetPlayerCount(context, 1);
	}

	public void Join()
	{
		Disconnect();
		m_HostEndPoint = new IPEndPoint(Address, Port);
		m_Client = new UdpClient(new IPEndPoint(IPAddress.Any, 0));
		m_HeardTime[m_HostEndPoint] = Time.realtimeSinceStartup;
		IsHost = false;
		Network.isClient = true;
		SendTo("HELLO", m_HostEndPoint);
	}

	public void Disconnect()
	{
		if (m_Client != null)
		{
			if (!IsHost && m_HostEndPoint != null && IsConnected)
			{
				SendTo("BYE", m_HostEndPoint);
			}
			if (IsHost)
			{
				Send("BYE");
			}
			m_Client.Close();
			m_Client = null;
		}
		m_Peers.Clear();
		m_HeardTime.Clear();
		m_HostEndPoint = null;
		IsHost = false;
		IsConnected = false;
		m_bLoading = false;
		Network.isServer = false;
		Network.isClient = false;
	}

	/// <summary>
	/// Sends a message to every other player (through the host for a client).
	/// </summary>
	public void Send(string sMessage)
	{
		if (m_Client == null)
		{
			return;
		}
		if (IsHost)
		{
			foreach (IPEndPoint peer in m_Peers)
			{
				SendTo(sMessage, peer);
			}
		}
		else if (m_HostEndPoint != null)
		{
			SendTo(sMessage, m_HostEndPoint);
		}
	}

	private void SendTo(string sMessage, IPEndPoint endPoint)
	{
		byte[] data = Encoding.UTF8.GetBytes(sMessage);
		try
		{
			m_Client.Send(data, data.Length, endPoint);
		}
		catch (SocketException e)
		{
			Debug.LogWarning("UDP send failed: " + e.Message);
		}
	}

	private void Update()
	{
		while (m_Client != null && m_Client.Available > 0)
		{
			IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
			byte[] data;
			try
			{
				data = m_Client.Receive(ref from);
			}
			catch (SocketException)
			{
				// A datagram refused by a closed port; nothing to read.
				continue;
			}
			Receive(Encoding.UTF8.GetString(data), from);
		}

		// Out of a race the players are only counted as heard; in a race a silent one is gone.
		GameState gameState = GameSingleton.Instance.gameState;
		bool bRacing = gameState != null && gameState.phase == GameState.Phase.Racing;
		foreach (IPEndPoint peer in new List<IPEndPoint>(m_HeardTime.Keys))
		{
			if (!bRacing)
			{
				m_HeardTime[peer] = Time.realtimeSinceStartup;
			}
			else if (Time.realtimeSinceStartup - m_HeardTime[peer] > SILENCE_TIMEOUT)
			{
				Left(peer);
				break;
			}
		}

		if (m_bLoading && Application.loadedLevelName == "Loading")
		{
			GameContext context = GameSingleton.Instance.context;
			if (!m_bLoadedSent)
			{
				m_bLoadedSent = true;
				Send("LOADED " + context.nNetPlayerId);
			}
			if (m_nLoadedCount >= context.nOtherCount)
			{
				m_bLoading = false;
				LevelLoader loader = context.GetComponent<LevelLoader>();
				loader.StartCoroutine(loader.NetworkLoadLevel());
			}
		}
	}

	/// <summary>
	/// Goes to the Loading scene for the race; NetworkLoadLevel goes on from there.
	/// </summary>
	private void LoadRace(GameContext context)
	{
		m_bLoading = true;
		m_bLoadedSent = false;
		m_nLoadedCount = 0;
		context.Application_LoadLevel("Race");
	}

	/// <summary>
	/// Tells the race that a player left (the legacy network's disconnection messages).
	/// </summary>
	private static void Disconnected(string sMessageName)
	{
		GameState gameState = GameSingleton.Instance.gameState;
		if (gameState != null)
		{
			gameState.gameObject.SendMessage(sMessageName, null, SendMessageOptions.DontRequireReceiver);
		}
	}

	/// <summary>
	/// A player left: for the host, one of its clients; for a client, the host.
	/// </summary>
	private void Left(IPEndPoint peer)
	{
		m_HeardTime.Remove(peer);
		m_Peers.Remove(peer);
		Disconnected(IsHost ? "OnPlayerDisconnected" : "OnDisconnectedFromServer");
	}

	private void Receive(string sMessage, IPEndPoint from)
	{
		GameContext context = GameSingleton.Instance.context;
		if (GameContext.NET_USE_DEBUG_LOG)
		{
			GameContext.NetDebugLog = "recv " + sMessage;
		}
		bool bKnown = m_HeardTime.ContainsKey(from);
		if (bKnown)
		{
			m_HeardTime[from] = Time.realtimeSinceStartup;
		}
		if (sMessage == "BYE")
		{
			if (bKnown)
			{
				Left(from);
			}
			return;
		}

		if (IsHost)
		{
			if (sMessage == "HELLO")
			{
				if (Application.loadedLevelName == "menu" && !m_Peers.Contains(from) && m_Peers.Count < MAX_PLAYERS - 1)
				{
					m_Peers.Add(from);
					m_HeardTime[from] = Time.realtimeSinceStartup;
					SendTo("WELCOME " + m_Peers.Count, from);
					SetPlayerCount(context, m_Peers.Count + 1);
					Send("PLAYERS " + (m_Peers.Count + 1));
					// A player has joined the host's race: both load it.
					Send("LOAD " + context.selectedRace);
					LoadRace(context);
				}
				return;
			}
			// Relay a client's message to the other clients.
			foreach (IPEndPoint peer in m_Peers)
			{
				if (!peer.Equals(from))
				{
					SendTo(sMessage, peer);
				}
			}
		}
		else
		{
			string[] words = sMessage.Split(' ');
			if (words[0] == "WELCOME" && words.Length > 1)
			{
				context.nNetPlayerId = int.Parse(words[1]);
				IsConnected = true;
				return;
			}
			if (words[0] == "PLAYERS" && words.Length > 1)
			{
				SetPlayerCount(context, int.Parse(words[1]));
				return;
			}
			if (words[0] == "LOAD" && words.Length > 1)
			{
				context.selectedRace = int.Parse(words[1]);
				LoadRace(context);
				return;
			}
		}

		if (sMessage.StartsWith("LOADED "))
		{
			++m_nLoadedCount;
			return;
		}

		NetRcpMsg msg = GetComponent<NetRcpMsg>();
		if (msg != null)
		{
			msg.Receive(sMessage);
		}
	}

	/// <summary>
	/// Sizes the context's table of the other players (ids 0..count-1 but the local one), keeping
	/// what was already received.
	/// </summary>
	private static void SetPlayerCount(GameContext context, int nPlayerCount)
	{
		int nOtherCount = Mathf.Max(0, nPlayerCount - 1);
		GameContext.ConcurrentData[] others = new GameContext.ConcurrentData[MAX_PLAYERS - 1];
		for (int i = 0; i < others.Length; ++i)
		{
			if (context.others != null && i < context.others.Length && i < context.nOtherCount)
			{
				others[i] = context.others[i];
			}
			else
			{
				others[i].Reset();
			}
		}
		context.others = others;
		context.nOtherCount = nOtherCount;
	}

	private void OnDestroy()
	{
		Disconnect();
	}
}
