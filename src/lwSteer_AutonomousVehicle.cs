using UnityEngine;

/// <summary>
/// The game's autonomous vehicle: a UnitySteer vehicle that also takes a one-off push
/// (m_v3InitialForce, a world vector, e.g. from a bump) into its next steering step, in the
/// vehicle's own axes.
/// </summary>
public class lwSteer_AutonomousVehicle : AutonomousVehicle
{
	public Vector3 m_v3InitialForce;

	protected override Vector3 AdjustRawSteeringForce(Vector3 force, float deltaTime)
	{
		if (m_v3InitialForce != Vector3.zero)
		{
			Transform trans = _transform != null ? _transform : transform;
			force += new Vector3(Vector3.Dot(m_v3InitialForce, trans.right), 0f, Vector3.Dot(m_v3InitialForce, trans.forward));
			m_v3InitialForce = Vector3.zero;
		}
		return force;
	}
}
