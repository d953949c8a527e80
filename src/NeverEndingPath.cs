using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The road as one endless path of visual path points. The control points of the path service
/// are interpolated (Hermite, Catmull-Rom tangents) at 2^VisualSubdivisionLevel path points per
/// control point, so global path index i lies at control point i / 2^VisualSubdivisionLevel.
/// Before the first and after the last control point the path goes on straight. Positions are
/// world positions (the path service sits at the origin).
/// </summary>
public class NeverEndingPath : MonoBehaviour
{
	public PathService pathService;
	public int endTrackIndex;
	public int endControlPointIndex;

	public int VisualSubdivisionLevel = 4;

	/// <summary>
	/// Path indices per metre, averaged over the whole path.
	/// </summary>
	public float meter2VisualPathIndex = 1f;

	private List<PathPoint> m_pathPoints = new List<PathPoint>();

	public int PathIndexPerControlPoint
	{
		get { return 1 << VisualSubdivisionLevel; }
	}

	/// <summary>
	/// Global index of the last path point, at the last control point.
	/// </summary>
	public int LastPathIndex
	{
		get { return m_pathPoints.Count - 1; }
	}

	// The player's state, read from the dynamic road.
	private float PlayerPathIndex
	{
		get
		{
			DynamicRoad road = GameSingleton.Instance.dynamicRoad;
			return road != null ? road.PlayerPathIndex : 0f;
		}
	}

	public bool IsInsideTunnel
	{
		get { return IsTunnelAt(PlayerPathIndex); }
	}

	/// <summary>
	/// Lights are on inside a tunnel and one control point before it.
	/// </summary>
	public bool NeedLights
	{
		get
		{
			float fIndex = PlayerPathIndex;
			return IsTunnelAt(fIndex) || IsTunnelAt(fIndex + PathIndexPerControlPoint);
		}
	}

	public WallMaterial WallType
	{
		get { return GetSegmentAt(PlayerPathIndex).wallMaterial; }
	}

	public void Init(PathService service)
	{
		pathService = service;
		m_pathPoints.Clear();
		int nCount = service.ControlPointCount;
		int nPerCP = PathIndexPerControlPoint;
		float fLength = 0f;
		for (int i = 0; i <= (nCount - 1) * nPerCP; ++i)
		{
			PathPoint p = ComputePoint((float)i / nPerCP);
			if (i > 0)
				fLength += (p.v3Position - m_pathPoints[i - 1].v3Position).magnitude;
			m_pathPoints.Add(p);
		}
		if (fLength > 0f)
			meter2VisualPathIndex = (m_pathPoints.Count - 1) / fLength;
	}

	/// <summary>
	/// Path point at a global path index; outside the track it is extrapolated.
	/// </summary>
	public PathPoint GetPathPoint(int nGlobalIndex)
	{
		if (nGlobalIndex >= 0 && nGlobalIndex < m_pathPoints.Count)
			return m_pathPoints[nGlobalIndex];
		return ComputePoint((float)nGlobalIndex / PathIndexPerControlPoint);
	}

	/// <summary>
	/// nCount path points from a global path index.
	/// </summary>
	public IList<PathPoint> GetPathPoints(int nFirstGlobalIndex, int nCount)
	{
		List<PathPoint> list = new List<PathPoint>(nCount);
		for (int i = 0; i < nCount; ++i)
			list.Add(GetPathPoint(nFirstGlobalIndex + i));
		return list;
	}

	/// <summary>
	/// Path points for nSegmentCount segments from control point nFirstControlPoint at
	/// 2^nSubdivLevel points per control point: a guard point, then the point at the first
	/// control point (index 1; control point c is at c*2^nSubdivLevel+1), ..., and a guard point
	/// after the last. Positions are local to parent, offset by localTranslation.
	/// </summary>
	public IList<PathPoint> GetWrapperForLevel(int nFirstControlPoint, int nSegmentCount, int nSubdivLevel, out Vector3 localTranslation, out Transform parent)
	{
		localTranslation = Vector3.zero;
		parent = null;
		int nPerCP = 1 << nSubdivLevel;
		int nSpan = nSegmentCount * PathService.ControlPointsPerSegment * nPerCP;
		if (nSubdivLevel == VisualSubdivisionLevel)
			return GetPathPoints(nFirstControlPoint * nPerCP - 1, nSpan + 3);

		List<PathPoint> list = new List<PathPoint>(nSpan + 3);
		for (int i = -1; i <= nSpan + 1; ++i)
			list.Add(ComputePoint(nFirstControlPoint + (float)i / nPerCP));
		return list;
	}

	/// <summary>
	/// Global path index (with fraction) of the path point nearest to a world position, searched
	/// around fHintIndex first, then over the whole path when that is far off.
	/// </summary>
	public float LocatePathIndex(Vector3 v3Position, float fHintIndex)
	{
		int nLast = m_pathPoints.Count - 1;
		int nHint = Mathf.Clamp(Mathf.RoundToInt(fHintIndex), 0, nLast);
		int nRange = 2 * PathIndexPerControlPoint;
		int nBest = FindNearest(v3Position, nHint - nRange, nHint + nRange);
		if ((m_pathPoints[nBest].v3Position - v3Position).magnitude > m_pathPoints[nBest].fWidth + 20f)
			nBest = FindNearest(v3Position, 0, nLast);

		// Fraction from the projection on the tangent, going on straight past both ends.
		PathPoint p = m_pathPoints[nBest];
		float fAlong = Vector3.Dot(v3Position - p.v3Position, p.v3Tangent);
		int nOther = fAlong >= 0f ? nBest + 1 : nBest - 1;
		float fStep = (nOther >= 0 && nOther <= nLast) ? (m_pathPoints[nOther].v3Position - p.v3Position).magnitude : 1f / meter2VisualPathIndex;
		float fFraction = fStep > 0f ? fAlong / fStep : 0f;
		if (nOther >= 0 && nOther <= nLast)
			fFraction = Mathf.Clamp(fFraction, -1f, 1f);
		return nBest + fFraction;
	}

	public SegmentData GetSegmentAt(float fPathIndex)
	{
		return pathService.GetSegmentData(GetSegmentIndexAt(fPathIndex));
	}

	public int GetSegmentIndexAt(float fPathIndex)
	{
		return pathService.GetSegmentIndex(fPathIndex / PathIndexPerControlPoint);
	}

	public bool IsTunnelAt(float fPathIndex)
	{
		if (fPathIndex < 0f || fPathIndex > LastPathIndex)
			return false;
		return GetSegmentAt(fPathIndex).generateTunnel;
	}

	private int FindNearest(Vector3 v3Position, int nFrom, int nTo)
	{
		nFrom = Mathf.Max(nFrom, 0);
		nTo = Mathf.Min(nTo, m_pathPoints.Count - 1);
		int nBest = nFrom;
		float fBest = float.MaxValue;
		for (int i = nFrom; i <= nTo; ++i)
		{
			float d = (m_pathPoints[i].v3Position - v3Position).sqrMagnitude;
			if (d < fBest)
			{
				fBest = d;
				nBest = i;
			}
		}
		return nBest;
	}

	// Tangent of the Hermite curve at a control point (Catmull-Rom; one-sided at the ends).
	private Vector3 ControlTangent(int i)
	{
		int nLast = pathService.ControlPointCount - 1;
		Vector3 prev = pathService.GetControlPoint(Mathf.Max(i - 1, 0)).v3Position;
		Vector3 next = pathService.GetControlPoint(Mathf.Min(i + 1, nLast)).v3Position;
		return (i == 0 || i == nLast) ? next - prev : 0.5f * (next - prev);
	}

	/// <summary>
	/// Path point at a global control point position (with fraction).
	/// </summary>
	private PathPoint ComputePoint(float fControlPoint)
	{
		int nLast = pathService.ControlPointCount - 1;
		PathPoint p = new PathPoint();
		if (nLast < 1)
		{
			PathPoint cp = pathService.GetControlPoint(0);
			p.v3Position = cp.v3Position;
			p.fWidth = cp.fWidth;
			p.fWallHeight = cp.fWallHeight;
			TrackUtils.SetFrame(p, Vector3.forward, cp.fRollAngle);
			return p;
		}

		if (fControlPoint < 0f || fControlPoint > nLast)
		{
			// Straight on from the nearest end, at that end's spacing.
			int nEnd = fControlPoint < 0f ? 0 : nLast;
			PathPoint cp = pathService.GetControlPoint(nEnd);
			Vector3 tangent = ControlTangent(nEnd);
			float fOver = fControlPoint - nEnd;
			p.v3Position = cp.v3Position + fOver * tangent;
			p.fWidth = cp.fWidth;
			p.fWallHeight = cp.fWallHeight;
			TrackUtils.SetFrame(p, tangent, cp.fRollAngle);
			return p;
		}

		int i = Mathf.Min((int)fControlPoint, nLast - 1);
		float t = fControlPoint - i;
		PathPoint a = pathService.GetControlPoint(i);
		PathPoint b = pathService.GetControlPoint(i + 1);
		Vector3 m0 = ControlTangent(i);
		Vector3 m1 = ControlTangent(i + 1);
		p.v3Position = TrackUtils.Hermite(a.v3Position, m0, b.v3Position, m1, t);
		p.fWidth = Mathf.Lerp(a.fWidth, b.fWidth, t);
		p.fWallHeight = Mathf.Lerp(a.fWallHeight, b.fWallHeight, t);
		TrackUtils.SetFrame(p, TrackUtils.HermiteDerivative(a.v3Position, m0, b.v3Position, m1, t), Mathf.LerpAngle(a.fRollAngle, b.fRollAngle, t));
		return p;
	}
}
