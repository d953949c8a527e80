using UnityEngine;
using UnitySteer.Helpers;

/// <summary>
/// The physical, visible body of a traffic car or AI, hung by a joint on its logic vehicle.
/// Spins and steers its wheels and switches its head and tail lights.
/// </summary>
public class TrafficVisual : MonoBehaviour
{
	public Transform[] frontWheels;
	public Transform[] backWheels;
	public GameObject[] headLights;
	public GameObject[] tailLights;
	public float wheelRadius = 0.35f;

	private float m_fWheelAngle;

	/// <summary>
	/// The logic vehicle this body follows.
	/// </summary>
	public IVehicle vehicle { get; set; }

	/// <summary>
	/// Turns the wheels for a linear speed in metres per second; the front wheels are steered by
	/// steerAngleDeg degrees.
	/// </summary>
	public void UpdateWheelsRotation(float fLinearSpeed, float fSteerAngleDeg)
	{
		m_fWheelAngle = Mathf.Repeat(m_fWheelAngle + Mathf.Rad2Deg * fLinearSpeed * Time.deltaTime / wheelRadius, 360f);
		float fSteer = Mathf.Clamp(fSteerAngleDeg, -45f, 45f);
		if (frontWheels != null)
		{
			foreach (Transform wheel in frontWheels)
			{
				if (wheel != null)
					wheel.localRotation = Quaternion.Euler(m_fWheelAngle, fSteer, 0f);
			}
		}
		if (backWheels != null)
		{
			foreach (Transform wheel in backWheels)
			{
				if (wheel != null)
					wheel.localRotation = Quaternion.Euler(m_fWheelAngle, 0f, 0f);
			}
		}
	}

	public void SetHeadLights(bool bOn)
	{
		SetLights(headLights, bOn);
	}

	public void SetTailLights(bool bOn)
	{
		SetLights(tailLights, bOn);
	}

	private static void SetLights(GameObject[] lights, bool bOn)
	{
		if (lights == null)
			return;
		foreach (GameObject light in lights)
		{
			if (light != null)
				light.active = bOn;
		}
	}

	void OnDestroy()
	{
		vehicle = null;
	}
}
