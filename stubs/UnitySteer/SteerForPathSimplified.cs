// Stand-in for the UnitySteer library's SteerForPathSimplified behaviour, written for this game's scripts.
using UnityEngine;
using UnitySteer;
using UnitySteer.Behaviors;

// Follows Path: seeks the path point that lies ahead of the vehicle's own projection on the path
// by the distance it covers in _predictionTime at full speed. Off the path, the vehicle closes
// the gap in about _predictionTime.
public class SteerForPathSimplified : Steering
{
	[SerializeField]
	float _predictionTime = 1f;

	public IPathway Path { get; set; }

	protected override Vector3 CalculateForce()
	{
		if (Path == null) return Vector3.zero;
		Vehicle vehicle = Vehicle;
		float along = Path.MapPointToPathDistance(vehicle.Position);
		float ahead = Mathf.Max(vehicle.Speed, vehicle.MaxSpeed) * _predictionTime;
		return vehicle.GetSeekVector(Path.MapPathDistanceToPoint(along + ahead));
	}
}
