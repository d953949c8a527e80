using UnityEngine;

/// <summary>
/// Trigger child of the player car around its body: cars passing through it are reported to
/// lwCar_Gameplay as dodges (it filters the Traffic, AI and CollidingTraffic layers itself).
/// </summary>
public class DodgeTrigger : MonoBehaviour
{
	private lwCar_Gameplay m_Car;

	private void Start()
	{
		for (Transform t = transform; t != null && m_Car == null; t = t.parent)
		{
			m_Car = t.GetComponent<lwCar_Gameplay>();
		}
	}

	private void OnTriggerEnter(Collider other)
	{
		if (m_Car != null && !other.isTrigger)
		{
			m_Car.DodgeTriggerEnter(other);
		}
	}

	private void OnTriggerExit(Collider other)
	{
		if (m_Car != null && !other.isTrigger)
		{
			m_Car.DodgeTriggerExit(other);
		}
	}
}
