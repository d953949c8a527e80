using UnityEngine;

/// <summary>
/// One point of the road path: position, frame (tangent along the road, normal up from the road,
/// left across it), full road width in metres, wall height and roll in degrees (-180..180).
/// Lists of path points start and end with a guard point.
/// </summary>
[System.Serializable]
public class PathPoint
{
	public Vector3 v3Position;
	public Vector3 v3Tangent = Vector3.forward;
	public Vector3 v3Normal = Vector3.up;
	public Vector3 v3Left = Vector3.left;
	public float fWidth;
	public float fWallHeight;
	public float fRollAngle;
}
