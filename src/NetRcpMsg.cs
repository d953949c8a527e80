using System;
using System.Globalization;
using UnityEngine;

/// <summary>
/// The race messages between players, sent through the UDPConnection on the same object as text
/// lines ("CAR id car color sticker turbo spoiler bull rims", "READY id", "VEHICLE id view",
/// "POS id z x y z qx qy qz qw", "FINISH id", "END order#time#..."). Received messages fill
/// GameContext.others, give a ghost car its NetworkCar (VEHICLE) and then its progress and place
/// (POS), and tell the GameState who finished.
/// Players have ids 0 (host) to n-1; the other players sit in GameContext.others in id order,
/// so a race slot is 0 for the local player and 1 + the others index for the rest.
/// </summary>
public class NetRcpMsg : MonoBehaviour
{
	private UDPConnection Connection
	{
		get { return GetComponent<UDPConnection>(); }
	}

	public void SendRcpMsgCarInfos(int nId, int nCar, int nColor, int nSticker, int nTurbo, int nSpoiler, int nBullbars, int nRims)
	{
		Send("CAR " + nId + " " + nCar + " " + nColor + " " + nSticker + " " + nTurbo + " " + nSpoiler + " " + nBullbars + " " + nRims);
	}

	public void SendRcpMsgReady(int nId)
	{
		Send("READY " + nId);
	}

	public void SendRcpMsgNetVehicle(int nId, NetworkViewID viewID)
	{
		Send("VEHICLE " + nId + " " + viewID);
	}

	/// <summary>
	/// The local car's path Z and place, sent each frame.
	/// </summary>
	public void SendRcpMsgCarPosition(int nId, float fPlayerZ, Vector3 v3Position, Quaternion qRotation)
	{
		Send("POS " + nId + " " + Number(fPlayerZ)
			+ " " + Number(v3Position.x) + " " + Number(v3Position.y) + " " + Number(v3Position.z)
			+ " " + Number(qRotation.x) + " " + Number(qRotation.y) + " " + Number(qRotation.z) + " " + Number(qRotation.w));
	}

	private static string Number(float f)
	{
		return f.ToString(CultureInfo.InvariantCulture);
	}

	private static float Number(string s)
	{
		return float.Parse(s, CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// A player crossed the line; it is applied here too, as for every player.
	/// </summary>
	public void SendRcpMsgFinishLine(int nId)
	{
		Send("FINISH " + nId);
		Receive("FINISH " + nId);
	}

	public void SendRcpMsgEndGame(string sRankData)
	{
		Send("END " + sRankData);
	}

	private void Send(string sMessage)
	{
		UDPConnection connection = Connection;
		if (connection != null)
		{
			connection.Send(sMessage);
		}
	}

	/// <summary>
	/// Applies a message received from another player.
	/// </summary>
	public void Receive(string sMessage)
	{
		GameContext context = GameSingleton.Instance.context;
		GameState gameState = GameSingleton.Instance.gameState;
		string[] words = sMessage.Split(' ');

		switch (words[0])
		{
		case "CAR":
			if (words.Length >= 9)
			{
				int nId = int.Parse(words[1]);
				int nIndex = OthersIndex(context, nId);
				if (nIndex >= 0)
				{
					context.others[nIndex].nId = nId;
					context.others[nIndex].nCarId = int.Parse(words[2]);
					context.others[nIndex].nColorId = int.Parse(words[3]);
					context.others[nIndex].nStickerId = int.Parse(words[4]);
					context.others[nIndex].nTurboId = int.Parse(words[5]);
					context.others[nIndex].nSpoilerId = int.Parse(words[6]);
					context.others[nIndex].nBullbarsId = int.Parse(words[7]);
					context.others[nIndex].nRimsId = int.Parse(words[8]);
				}
			}
			break;

		case "READY":
			if (words.Length >= 2)
			{
				int nIndex = OthersIndex(context, int.Parse(words[1]));
				if (nIndex >= 0)
				{
					context.others[nIndex].bIsReady = true;
				}
			}
			break;

		case "VEHICLE":
			// The player's network vehicle: its ghost car (found by its NetVehicleNumber) gets the
			// NetworkCar that the POS messages fill.
			if (words.Length >= 2)
			{
				int nId = int.Parse(words[1]);
				foreach (NetVehicleNumber number in (NetVehicleNumber[])FindObjectsOfType(typeof(NetVehicleNumber)))
				{
					if (number.nNumPlayerId == nId && number.GetComponent<NetworkCar>() == null)
					{
						number.gameObject.AddComponent<NetworkCar>();
					}
				}
			}
			break;

		case "POS":
			if (words.Length >= 10)
			{
				int nIndex = OthersIndex(context, int.Parse(words[1]));
				if (nIndex >= 0 && context.others[nIndex].visualObj != null)
				{
					NetworkCar network = context.others[nIndex].visualObj.GetComponentInChildren<NetworkCar>();
					if (network != null)
					{
						network.SetReceived(Number(words[2]),
							new Vector3(Number(words[3]), Number(words[4]), Number(words[5])),
							new Quaternion(Number(words[6]), Number(words[7]), Number(words[8]), Number(words[9])));
					}
				}
			}
			break;

		case "FINISH":
			if (words.Length >= 2 && gameState != null && gameState.Arrived != null)
			{
				int nSlot = RaceSlot(context, int.Parse(words[1]));
				if (nSlot >= 0 && nSlot < gameState.Arrived.Length)
				{
					gameState.Racing_OnFinishLine(nSlot);
				}
			}
			break;

		case "END":
			// The host's slots are player ids (the host is 0, its others are 1..n-1 in order).
			if (words.Length >= 2 && gameState != null && gameState.Arrived != null)
			{
				string[] data = words[1].Split('#');
				for (int i = 0; i + 1 < data.Length; i += 2)
				{
					int nSlot = RaceSlot(context, int.Parse(data[i]));
					float fTime;
					if (!float.TryParse(data[i + 1], out fTime))
					{
						fTime = -1f;
					}
					if (nSlot >= 0 && nSlot < gameState.Arrived.Length)
					{
						gameState.Racing_OnFinishLine(nSlot, fTime);
					}
				}
			}
			break;

		default:
			break;
		}
	}

	private static int OthersIndex(GameContext context, int nId)
	{
		if (nId < 0 || nId == context.nNetPlayerId || context.others == null)
		{
			return -1;
		}
		int nIndex = (nId < context.nNetPlayerId) ? nId : nId - 1;
		return (nIndex < context.others.Length) ? nIndex : -1;
	}

	private static int RaceSlot(GameContext context, int nId)
	{
		if (nId == context.nNetPlayerId)
		{
			return 0;
		}
		int nIndex = OthersIndex(context, nId);
		return (nIndex >= 0) ? nIndex + 1 : -1;
	}
}
