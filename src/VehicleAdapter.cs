using UnityEngine;
using UnitySteer.Helpers;

/// <summary>
/// Maps the player's car into traffic space, like the AIs: Position.x is the lane index (lane
/// widths from the centre line, positive on the player's side), Position.z the global path
/// index of the car, with fraction.
/// </summary>
public class VehicleAdapter : MonoBehaviour, IVehicle
{
	private float m_fPathIndex = -1f;

	public Vector3 Position
	{
		get
		{
			GameSingleton singleton = GameSingleton.Instance;
			NeverEndingPath path = singleton.pathAdapter;
			if (path == null)
				return Vector3.zero;
			Vector3 v3Position = transform.position;
			if (m_fPathIndex < 0f && singleton.dynamicRoad != null)
				m_fPathIndex = singleton.dynamicRoad.PlayerPathIndex;
			m_fPathIndex = path.LocatePathIndex(v3Position, m_fPathIndex);

			PathPoint p = path.GetPathPoint(Mathf.Clamp(Mathf.RoundToInt(m_fPathIndex), 0, path.LastPathIndex));
			float fLaneWidth = singleton.trafficManager != null ? singleton.trafficManager.laneWidth : 3.5f;
			float fLane = -Vector3.Dot(v3Position - p.v3Position, p.v3Left) / fLaneWidth;
			return new Vector3(fLane, 0f, m_fPathIndex);
		}
	}
}
