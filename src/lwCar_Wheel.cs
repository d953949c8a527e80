using UnityEngine;

/// <summary>
/// One wheel of a car, on the GameObject of its WheelCollider. Gives the collider and how far the
/// suspension hangs: 0 fully compressed, 1 fully extended or off the ground.
/// </summary>
public class lwCar_Wheel : MonoBehaviour
{
	public WheelCollider wheelCollider;

	public WheelCollider getWheelCollider()
	{
		if (wheelCollider == null)
		{
			wheelCollider = GetComponent<WheelCollider>();
		}
		return wheelCollider;
	}

	public float getExtension()
	{
		WheelCollider wc = getWheelCollider();
		WheelHit hit;
		if (wc == null || !wc.enabled || !wc.GetGroundHit(out hit))
		{
			return 1f;
		}
		// The wheel's ray starts at its center; the tyre touches at radius below the hub.
		float fTravel = -(wc.transform.InverseTransformPoint(hit.point) - wc.center).y - wc.radius;
		if (wc.suspensionDistance <= 0f)
		{
			return 0f;
		}
		return Mathf.Clamp01(fTravel / wc.suspensionDistance);
	}
}
