/*
 * Serializable per-segment settings for border, tunnel and wall options, width and height limits,
 * prop and traffic densities, and the placement of a bonus truck, a police road block and an
 * obstacle by control-point index. The copy constructor copies fields one by one.
 */
using UnityEngine;

[System.Serializable]
public class SegmentData
{
	public bool generateBorder = true;
	public bool generateTunnel = false;
	/// <summary>
	/// Hidden from the inspector, so these values are only set from code.
	/// </summary>
	[HideInInspector]
	public bool bIsNeighborWithTunnelAtBeginning;
	[HideInInspector]
	public bool bIsNeighborWithTunnelAtTheEnd;
	public RoadBorderMaterial borderMaterial;
	public WallMaterial wallMaterial = WallMaterial.Slide;
	/// <summary>
	/// Hidden and not copied by the copy constructor, so the width and height limits below stay 0
	/// in a copy.
	/// </summary>
	[HideInInspector]
	public float minWidth;
	[HideInInspector]
	public float maxWidth;
	[HideInInspector]
	public float maxHeight;
	public float propsDensity = 1.0f;
	public float propsDensity_iOS = 1.0f;
	public float trafficDensity = 1.0f;
	public float fwTrafficDensity = 1.0f;
	public float bwTrafficDensity = 1.0f;

	public float controlPointIndex = 0.5f;

	public bool bonusTruck;

	public int laneIndex;

	public bool policeRoadBlock;

	public bool obstacle;

	public float policeControlPointIndex = 1.5f;

	public int laneOccupiedCount = 1;

	public Obstacle obstacleType;

	public float obstacleControlPointIndex = 3.5f;

	public SegmentData() { }
	
	/// <summary>
	/// Copies every field except minWidth, maxWidth and maxHeight. A new field needs its own line
	/// here, or copies fall back to its default.
	/// </summary>
	public SegmentData(SegmentData other)
	{
		generateBorder = other.generateBorder;
		generateTunnel = other.generateTunnel;
		bIsNeighborWithTunnelAtBeginning = other.bIsNeighborWithTunnelAtBeginning;
		bIsNeighborWithTunnelAtTheEnd = other.bIsNeighborWithTunnelAtTheEnd;
		borderMaterial = other.borderMaterial;
		wallMaterial = other.wallMaterial;
		propsDensity = other.propsDensity;
		propsDensity_iOS = other.propsDensity_iOS;
		trafficDensity = other.trafficDensity;
		fwTrafficDensity = other.fwTrafficDensity;
		bwTrafficDensity = other.bwTrafficDensity;
		bonusTruck = other.bonusTruck;
		controlPointIndex = other.controlPointIndex;
		laneIndex = other.laneIndex;
		policeRoadBlock = other.policeRoadBlock;
		policeControlPointIndex = other.policeControlPointIndex;
		obstacle = other.obstacle;
		obstacleType = other.obstacleType;
		obstacleControlPointIndex = other.obstacleControlPointIndex;
		laneOccupiedCount = other.laneOccupiedCount;
 	}
	
	/// <summary>
	/// Reads segment.data directly, so both the segment and its data must be non-null.
	/// </summary>
	public SegmentData(RoadSegment segment) : this(segment.data) { }
}
