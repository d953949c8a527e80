// Stand-in for the UnitySteer library's AutonomousVehicle, written for this game's scripts.
using UnityEngine;
using UnitySteer.Behaviors;

// A vehicle moved by the steering behaviours on its GameObject. Each fixed step it sums their
// weighed forces, clamps the sum to MaxForce, turns it into a new velocity capped at MaxSpeed, and
// writes the result through the virtual Position and forward setters.
public class AutonomousVehicle : Vehicle
{
	Steering[] _steerings;

	protected override void Start()
	{
		base.Start();
		_steerings = null;
	}

	// A subclass may add to (or change) the summed steering force before it is clamped.
	protected virtual Vector3 AdjustRawSteeringForce(Vector3 force, float deltaTime)
	{
		return force;
	}

	protected virtual void FixedUpdate()
	{
		if (!CanMove)
		{
			Speed = 0f;
			return;
		}
		float dt = Time.fixedDeltaTime;
		if (_steerings == null) _steerings = GetComponents<Steering>();

		Vector3 force = Vector3.zero;
		foreach (Steering steering in _steerings)
		{
			if (steering != null && steering.enabled) force += steering.WeighedForce;
		}
		force = Vector3.ClampMagnitude(AdjustRawSteeringForce(force, dt), MaxForce);

		Vector3 velocity = Vector3.ClampMagnitude(Velocity + force * (dt / Mathf.Max(_mass, 0.0001f)), MaxSpeed);
		float speed = velocity.magnitude;
		if (speed > 1e-5f) forward = velocity / speed;
		Speed = speed;
		if (speed > 0f) Position = Position + velocity * dt;
	}
}
