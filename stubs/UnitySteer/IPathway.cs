// Stand-in for the UnitySteer library's path interface (UnitySteer), written for this game's scripts.
using UnityEngine;

namespace UnitySteer
{
	// A path SteerForPathSimplified can follow: distance along the path <-> point.
	public interface IPathway
	{
		// Distance along the path of the path point nearest to point.
		float MapPointToPathDistance(Vector3 point);
		// The point on the path at that distance along it.
		Vector3 MapPathDistanceToPoint(float pathDistance);
	}
}
