using UnityEngine;

/// <summary>
/// Network progress of a car: the local car publishes its path Z and its place each frame, a
/// ghost car (with NetVehicleNumber) holds the last Z received for its player and is moved to the
/// place received.
/// </summary>
public class NetworkCar : MonoBehaviour
{
	public float PlayerZ;

	private void Update()
	{
		GameContext context = GameSingleton.Instance.context;
		if (context.netRcpMsg != null && GetComponent<NetVehicleNumber>() == null)
		{
			context.netRcpMsg.SendRcpMsgCarPosition(context.nNetPlayerId, PlayerZ, transform.position, transform.rotation);
		}
	}

	/// <summary>
	/// A ghost car takes what its player sent.
	/// </summary>
	public void SetReceived(float fPlayerZ, Vector3 v3Position, Quaternion qRotation)
	{
		PlayerZ = fPlayerZ;
		transform.position = v3Position;
		transform.rotation = qRotation;
	}
}
