// Stand-in for the UnitySteer library's helper interfaces (UnitySteer.Helpers), written for this game's scripts.
using UnityEngine;

namespace UnitySteer.Helpers
{
	// Anything that has a position the steering code can read: the game's steering AI, its traffic
	// vehicles and the player's adapter.
	public interface IVehicle
	{
		Vector3 Position { get; }
		GameObject gameObject { get; }
	}

	// What a vehicle senses its neighbours with. The game only names the type.
	public interface IRadar
	{
	}

	// An obstacle the vehicles may avoid. The game only names the type.
	public interface ISphericalObstacle
	{
	}

	// A region the vehicle must stay inside (see SteerForContainment).
	public interface ISurface
	{
		// True when point is outside the surface; then onSurface is the nearest point on its edge
		// and normal points back inside.
		bool AnalyzePoint(Vector3 point, ref Vector3 onSurface, ref Vector3 normal);
	}
}
