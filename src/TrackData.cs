/*
 * ScriptableObject asset that stores a track's control points, segment settings and required
 * obstacles. ExtractPathPoints turns a run of consecutive control points into PathPoints.
 */
using UnityEngine;

[System.Serializable]
public class TrackData : ScriptableObject
{

	// Array containing informations about control points
	public ControlPointData[] controlPointDataArray;
	// Array containing informations about segments
	public SegmentData[] segmentDataArray;

	public Obstacle[] requiredObstacles;

	/// <summary>
	/// Reads controlPointDataArray from nControlPointIndex through nControlPointIndex +
	/// nControlPointCount - 1, so the caller must keep this range inside the array. Positions are
	/// converted into root's local space.
	/// </summary>
	public void ExtractPathPoints(int nControlPointIndex, int nControlPointCount, Transform root, out PathPoint[] pathPoints)
	{
		pathPoints = new PathPoint[nControlPointCount];
		for (int i=0; i<nControlPointCount; ++i)
		{
			ControlPointData cpData = controlPointDataArray[i+nControlPointIndex];
			PathPoint pathPoint = new PathPoint();

			// Put ControlPointData into PathPoint
			pathPoint.v3Position = root.InverseTransformPoint(cpData.position);

			Vector3 euler = cpData.rotation.eulerAngles;
			// eulerAngles.z lies in 0–360 and is mapped to -180–180, so a roll of 350 becomes -10,
			// while 180 stays 180.
			if (euler.z > 180)
				euler.z -= 360;			
			pathPoint.fRollAngle = euler.z;
			
			// Only position, roll, width and wall height are filled in; the other PathPoint fields
			// keep their defaults.
			pathPoint.fWidth = cpData.width;
			pathPoint.fWallHeight = cpData.wallHeight;
		
			pathPoints[i] = pathPoint;
		}
	}
}
