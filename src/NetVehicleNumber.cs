using UnityEngine;

/// <summary>
/// Network player id of a ghost car.
/// </summary>
[AddComponentMenu("Crazy Cars/Network/Net Vehicle Number")]
public class NetVehicleNumber : MonoBehaviour
{
	public int nNumPlayerId = -1;
}
