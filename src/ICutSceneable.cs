using UnityEngine;

/// <summary>
/// A body that the crash cut scene can rewind: the state of its last three physics steps,
/// index 0 the newest.
/// </summary>
public interface ICutSceneable
{
	bool bUsedInCutScene { get; set; }
	Vector3[] v3PrevFrameVelocity { get; }
	Vector3[] v3PrevFrameAngularV { get; }
	Vector3[] v3PrevFramePosition { get; }
	Quaternion[] qPrevFrameRotation { get; }
}
