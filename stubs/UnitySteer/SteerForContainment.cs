// Stand-in for the UnitySteer library's SteerForContainment behaviour, written for this game's scripts.
using UnityEngine;
using UnitySteer.Behaviors;
using UnitySteer.Helpers;

// Keeps the vehicle inside Surface: when the position predicted _predictionTime ahead is outside,
// it pushes back along the surface normal at full force and cancels the outward velocity.
public class SteerForContainment : Steering
{
	[SerializeField]
	float _predictionTime = 0.5f;

	public ISurface Surface { get; set; }

	protected override Vector3 CalculateForce()
	{
		if (Surface == null) return Vector3.zero;
		Vehicle vehicle = Vehicle;
		Vector3 onSurface = Vector3.zero;
		Vector3 normal = Vector3.zero;
		if (!Surface.AnalyzePoint(vehicle.PredictFuturePosition(_predictionTime), ref onSurface, ref normal))
			return Vector3.zero;
		float outward = Mathf.Max(0f, -Vector3.Dot(vehicle.Velocity, normal));
		return normal * (vehicle.MaxForce + outward / _predictionTime);
	}
}
