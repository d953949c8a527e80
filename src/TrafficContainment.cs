/*
 * Treats the road as a straight strip running along +z from the first point, one unit of z per
 * path segment, and keeps points within its width. Both public methods call BasicShapeUtility,
 * which reports a point inside the half width as no contact and otherwise gives the boundary point
 * on that side with a normal pointing back inward.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnitySteer.Helpers;

/// <summary>
/// Traffic containment.
/// Keeps traffic vehicles inside the road width along the path
/// </summary>
public struct TrafficContainment : ISurface
{
	private float m_fLaneWidth;
	private IList<PathPoint> m_pathPoints;
	private float m_fTotalPathLength;
	private Vector3 m_v3FirstPoint;

	public TrafficContainment(float fLaneWidth, IList<PathPoint> pathPoints, int nSegmentCount, Vector3 firstPoint)
	{
		m_fLaneWidth = fLaneWidth;
		m_pathPoints = pathPoints;
		m_fTotalPathLength = nSegmentCount;
		m_v3FirstPoint = firstPoint;
	}

	public bool AnalyzePoint(Vector3 point, ref Vector3 onSurface, ref Vector3 normal)
	{
		return BasicShapeUtility(true, point, ref onSurface, ref normal);
	}

	public void MapPointToSurface(Vector3 point, ref Vector3 onSurface, ref Vector3 normal)
	{
		BasicShapeUtility(false, point, ref onSurface, ref normal);
	}

	private bool BasicShapeUtility(bool returnMode, Vector3 point, ref Vector3 onSurface, ref Vector3 normal)
	{
		Vector3 v3Local = point - m_v3FirstPoint;
		float fPathPos = Mathf.Clamp(v3Local.z, 0, m_fTotalPathLength);
		float fHalfWidth = 1.0f;
		int nSegmentIndex = (int)fPathPos;

		if(m_pathPoints != null)
		{
			PathPoint prevPoint = m_pathPoints[nSegmentIndex];
			PathPoint nextPoint = m_pathPoints[nSegmentIndex + 1];
			float fRatio = fPathPos - nSegmentIndex;
			// With lane width 2 and local z 3.25 between widths 8 and 12: segment 3, ratio 0.25,
			// road width 9, half width 4.5 / 2 = 2.25; without path points it stays 1.
			float fRoadHalfWidth = 0.5f * Mathf.Lerp(prevPoint.fWidth, nextPoint.fWidth, fRatio);
			fHalfWidth = fRoadHalfWidth / m_fLaneWidth;
		}

		float fSideDist = Vector3.Dot(Vector3.right, v3Local - nSegmentIndex * Vector3.forward);

		if(returnMode && Mathf.Abs(fSideDist) < fHalfWidth)
			return false;

		Vector3 v3Center = fPathPos * Vector3.forward + m_v3FirstPoint;
		// The side distance is simply the local x, and Mathf.Sign gives 1 for 0, so a point on the
		// centre line maps to the right edge.
		normal = Mathf.Sign(fSideDist) * Vector3.left;
		onSurface = v3Center - normal * fHalfWidth;
		return true;
	}
}
