using UnityEngine;

/// <summary>
/// One control point of a track asset: world position, rotation (its z euler angle is the road
/// roll), road width and wall height, both in metres.
/// </summary>
[System.Serializable]
public class ControlPointData
{
	public Vector3 position;
	public Quaternion rotation = Quaternion.identity;
	public float width = 16f;
	public float wallHeight = 2f;
}
