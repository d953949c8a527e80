using UnityEngine;

/// <summary>
/// Network progress of a car: the local car publishes its path Z, a ghost car holds the last Z
/// received for its player.
/// </summary>
[AddComponentMenu("Crazy Cars/Network/Network Car")]
public class NetworkCar : MonoBehaviour
{
	public float PlayerZ;
}
