using UnityEngine;

/// <summary>
/// Spark emitter in the player car's children. EmitSparks moves the emitter to a contact point
/// and lets it emit for one frame, the more sparks the higher the intensity (0..1).
/// </summary>
public class Sparks : MonoBehaviour
{
	public ParticleEmitter sparksEmitter;
	public float maxSpeed = 5f;

	private bool m_bEmitted;

	private void Awake()
	{
		if (sparksEmitter == null)
		{
			sparksEmitter = GetComponentInChildren<ParticleEmitter>();
		}
		if (sparksEmitter != null)
		{
			sparksEmitter.emit = false;
		}
	}

	public void EmitSparks(Vector3 point, Vector3 vel, float intensity)
	{
		if (sparksEmitter == null || intensity <= 0f)
		{
			return;
		}
		sparksEmitter.transform.position = point;
		sparksEmitter.localVelocity = vel + Vector3.up * (maxSpeed * Mathf.Clamp01(intensity));
		sparksEmitter.emit = true;
		m_bEmitted = true;
	}

	private void LateUpdate()
	{
		// Emission lasts the frame of the call only.
		if (m_bEmitted)
		{
			m_bEmitted = false;
		}
		else if (sparksEmitter != null && sparksEmitter.emit)
		{
			sparksEmitter.emit = false;
		}
	}
}
