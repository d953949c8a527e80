using UnityEngine;

/// <summary>
/// Network player id of a ghost car.
/// </summary>
public class NetVehicleNumber : MonoBehaviour
{
	public int nNumPlayerId = -1;
}
