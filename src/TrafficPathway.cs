using UnityEngine;
using UnitySteer;

/// <summary>
/// A straight path in traffic space (x = lane index, z = global path index) from firstPoint
/// along +z, SegmentCount path indices long. It goes on straight past both ends.
/// </summary>
public class TrafficPathway : IPathway
{
	public Vector3 firstPoint;

	public int SegmentCount { get; set; }

	public TrafficPathway()
	{
		SegmentCount = 1;
	}

	public float MapPointToPathDistance(Vector3 point)
	{
		return point.z - firstPoint.z;
	}

	public Vector3 MapPathDistanceToPoint(float fPathDistance)
	{
		return new Vector3(firstPoint.x, firstPoint.y, firstPoint.z + fPathDistance);
	}
}
