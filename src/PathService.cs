using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Holds the race's tracks and chains their control points into one global list. Consecutive
/// tracks share their joint control point (the last of one is the first of the next). A segment
/// is four control points of one track; segment s of a track holds its SegmentData[s].
/// </summary>
public class PathService : MonoBehaviour
{
	public const int ControlPointsPerSegment = 4;

	public List<TrackConfig> tracks = new List<TrackConfig>();

	// Global control points, positions relative to this object (placed at the origin).
	private List<PathPoint> m_controlPoints = new List<PathPoint>();

	// Global segments: data and first control point.
	private List<SegmentData> m_segments = new List<SegmentData>();
	private List<int> m_segmentFirstControlPoint = new List<int>();

	public int ControlPointCount
	{
		get { return m_controlPoints.Count; }
	}

	public int SegmentCount
	{
		get { return m_segments.Count; }
	}

	public void Init()
	{
		m_controlPoints.Clear();
		m_segments.Clear();
		m_segmentFirstControlPoint.Clear();

		for (int t = 0; t < tracks.Count; ++t)
		{
			TrackData data = tracks[t].TrackAsset;
			int nCount = GetControlPointCount(t);
			PathPoint[] points;
			data.ExtractPathPoints(0, nCount, transform, out points);

			// The joint control point is already in the list from the previous track.
			int nFirst = m_controlPoints.Count == 0 ? 0 : m_controlPoints.Count - 1;
			for (int i = (t == 0 ? 0 : 1); i < nCount; ++i)
				m_controlPoints.Add(points[i]);

			int nSegmentCount = (nCount - 1 + ControlPointsPerSegment - 1) / ControlPointsPerSegment;
			for (int s = 0; s < nSegmentCount; ++s)
			{
				SegmentData segment = null;
				if (data.segmentDataArray != null && s < data.segmentDataArray.Length)
					segment = data.segmentDataArray[s];
				m_segments.Add(segment ?? new SegmentData());
				m_segmentFirstControlPoint.Add(nFirst + s * ControlPointsPerSegment);
			}
		}
	}

	public TrackConfig GetTrackConfig(int nTrackIndex)
	{
		return tracks[nTrackIndex];
	}

	public int GetControlPointCount(int nTrackIndex)
	{
		return tracks[nTrackIndex].TrackAsset.controlPointDataArray.Length;
	}

	public PathPoint GetControlPoint(int nGlobalIndex)
	{
		return m_controlPoints[nGlobalIndex];
	}

	public SegmentData GetSegmentData(int nSegment)
	{
		return m_segments[nSegment];
	}

	public int GetSegmentFirstControlPoint(int nSegment)
	{
		return m_segmentFirstControlPoint[nSegment];
	}

	/// <summary>
	/// Last control point of a segment (the first of the next one).
	/// </summary>
	public int GetSegmentLastControlPoint(int nSegment)
	{
		if (nSegment + 1 < m_segments.Count)
			return m_segmentFirstControlPoint[nSegment + 1];
		return m_controlPoints.Count - 1;
	}

	/// <summary>
	/// The segment holding a global control point position, clamped to the existing segments.
	/// </summary>
	public int GetSegmentIndex(float fGlobalControlPoint)
	{
		int nSegment = 0;
		while (nSegment + 1 < m_segments.Count && m_segmentFirstControlPoint[nSegment + 1] <= fGlobalControlPoint)
			++nSegment;
		return nSegment;
	}
}
