using UnityEngine;

/// <summary>
/// One of the triggers of a bonus truck (its ramp entry, the activation zone at the back, the
/// stuck test). It forwards the player car's enter, stay and exit to lwCar_Gameplay with its
/// event kind and its own collider. A car with several colliders counts once.
/// </summary>
public class BonusTruckTrigger : MonoBehaviour
{
	public enum TriggerEvent
	{
		Enter,
		Activate,
		Test
	}

	public TriggerEvent triggerEvent = TriggerEvent.Enter;

	private lwCar_Gameplay m_Car;
	private Collider m_FirstCollider;
	private int m_nInsideCount;

	private void OnTriggerEnter(Collider other)
	{
		lwCar_Gameplay car = FindCar(other);
		if (car == null) return;

		if (m_nInsideCount == 0)
		{
			m_Car = car;
			m_FirstCollider = other;
			car.BonusTruckTriggerEnter(triggerEvent, GetComponent<Collider>());
		}
		++m_nInsideCount;
	}

	private void OnTriggerStay(Collider other)
	{
		if (m_Car != null && other == m_FirstCollider)
		{
			m_Car.BonusTruckTriggerStay(triggerEvent, GetComponent<Collider>());
		}
	}

	private void OnTriggerExit(Collider other)
	{
		lwCar_Gameplay car = FindCar(other);
		if (car == null || car != m_Car) return;

		--m_nInsideCount;
		if (m_nInsideCount <= 0)
		{
			m_nInsideCount = 0;
			m_Car = null;
			m_FirstCollider = null;
			car.BonusTruckTriggerExit(triggerEvent, GetComponent<Collider>());
		}
	}

	private static lwCar_Gameplay FindCar(Collider other)
	{
		if (other.isTrigger) return null;
		for (Transform t = other.transform; t != null; t = t.parent)
		{
			lwCar_Gameplay car = t.GetComponent<lwCar_Gameplay>();
			if (car != null) return car;
		}
		return null;
	}
}
