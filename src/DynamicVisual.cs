/*
 * Keeps a moving window of roadside prop groups around the player. Each frame it finds the segment
 * under the player, destroys the groups of segments that have left the window and builds groups
 * for segments that have entered it. m_segmentProps maps a segment index to its group's root
 * object. Init must run first, because Update does nothing while m_path is null.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Roadside props around the player: for each of the visiblePropsSegmentCount segments from the
/// player's one, propsCountPerSegment * SegmentData.propsDensity props stand beside the road,
/// alternating sides. Props are blank placeholders.
/// </summary>
public class DynamicVisual : MonoBehaviour
{
	public int visiblePropsSegmentCount = 3;
	public int propsCountPerSegment = 4;
	public float propsSideDistance = 3f;

	private NeverEndingPath m_path;
	private Dictionary<int, GameObject> m_segmentProps = new Dictionary<int, GameObject>();

	public void Init()
	{
		m_path = GameSingleton.Instance.pathAdapter;
		UpdateProps();
	}

	void Update()
	{
		if (m_path != null)
			UpdateProps();
	}

	void OnDestroy()
	{
		m_path = null;
	}

	private void UpdateProps()
	{
		DynamicRoad road = GameSingleton.Instance.dynamicRoad;
		float fPlayerIndex = road != null ? road.PlayerPathIndex : 0f;
		int nFrom = m_path.GetSegmentIndexAt(fPlayerIndex);
		// The window ends visiblePropsSegmentCount-1 segments ahead of the player's segment,
		// clamped to the last segment. For example, nFrom 5, a count of 3 and 7 segments give
		// min(6, 7) = 6, so segments 5 and 6 are kept.
		int nTo = Mathf.Min(m_path.pathService.SegmentCount - 1, nFrom + visiblePropsSegmentCount - 1);

		// The keys are gathered into a list before removal, because removing from a dictionary
		// while enumerating it throws.
		List<int> toRemove = new List<int>();
		foreach (int s in m_segmentProps.Keys)
		{
			if (s < nFrom || s > nTo)
				toRemove.Add(s);
		}
		foreach (int s in toRemove)
		{
			Destroy(m_segmentProps[s]);
			m_segmentProps.Remove(s);
		}

		for (int s = nFrom; s <= nTo; ++s)
		{
			if (!m_segmentProps.ContainsKey(s))
				m_segmentProps[s] = BuildProps(s);
		}
	}

	private GameObject BuildProps(int nSegment)
	{
		PathService service = m_path.pathService;
		GameObject root = new GameObject("Props_" + nSegment);
		root.transform.parent = transform;
		int nCount = Mathf.RoundToInt(propsCountPerSegment * service.GetSegmentData(nSegment).propsDensity);
		if (nCount <= 0)
			return root;

		int nFirst = service.GetSegmentFirstControlPoint(nSegment) * m_path.PathIndexPerControlPoint;
		int nSpan = (service.GetSegmentLastControlPoint(nSegment) - service.GetSegmentFirstControlPoint(nSegment)) * m_path.PathIndexPerControlPoint;
		for (int i = 0; i < nCount; ++i)
		{
			// Integer division spreads the props evenly along the segment. For example, 4 props
			// over a 40-index span sit at offsets 0, 10, 20 and 30.
			PathPoint p = m_path.GetPathPoint(nFirst + (i * nSpan) / nCount);
			float fSide = (i % 2 == 0) ? 1f : -1f;
			GameObject prop = new GameObject("Prop_" + i);
			prop.transform.parent = root.transform;
			// Even props go on the v3Left side and odd props on the other side, each half the road
			// width plus propsSideDistance from the centre.
			prop.transform.position = p.v3Position + fSide * (0.5f * p.fWidth + propsSideDistance) * p.v3Left;
			prop.transform.rotation = Quaternion.LookRotation(p.v3Tangent, p.v3Normal);
		}
		return root;
	}
}
