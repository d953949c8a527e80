using UnityEngine;

/// <summary>
/// A body whose velocity is measured from its moves rather than read from physics.
/// </summary>
public interface IKinematic
{
	Vector3 kinematicVelocity { get; }
	float kinematicVelocitySqrMagnitude { get; }
}
