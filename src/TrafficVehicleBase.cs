using UnityEngine;
using System.Collections.Generic;
using UnitySteer.Helpers;

/// <summary>
/// Logic body of a traffic vehicle. It lives in traffic space: its instance holds the bubble,
/// the bubble path index and the lane. Each physics step it moves along its lane at speed path
/// indices per second (forward on lanes >= 0, backward on the oncoming lanes < 0) and places
/// its transform on the road from the bubble's path points.
/// </summary>
[RequireComponent(typeof(Rigidbody))]
public abstract class TrafficVehicleBase : MonoBehaviour, IVehicle
{
	protected TrafficInstance instance;
	protected Transform m_transform;
	protected TrafficManager m_trafficManager;
	protected PathPoint m_prevPoint;
	protected PathPoint m_nextPoint;
	/// <summary>
	/// Path indices per second.
	/// </summary>
	protected float speed;
	protected bool m_bIsVisible;

	/// <summary>
	/// Position in traffic space: lane index, 0, global path index.
	/// </summary>
	public Vector3 Position
	{
		get
		{
			if (instance == null || instance.bubble == null)
				return Vector3.zero;
			int nPerBubble = m_trafficManager != null ? m_trafficManager.PathIndexPerBubble : instance.bubble.pathPoints.Count - 3;
			return new Vector3(instance.fLaneIndex, 0f, instance.bubble.nGlobalBubbleIndex * nPerBubble + instance.fBubblePathIndex - 1f);
		}
	}

	public float Speed
	{
		get { return speed; }
		set { speed = Mathf.Max(0f, value); }
	}

	public abstract void SetVisible(bool bIsVisible);

	/// <summary>
	/// Gives the vehicle its traffic slot and the manager that moves it between bubbles.
	/// </summary>
	public void SetInstance(TrafficManager manager, TrafficInstance trafficInstance)
	{
		m_trafficManager = manager;
		instance = trafficInstance;
		if (instance != null)
			instance.vehicle = this;
	}

	public TrafficInstance GetInstance()
	{
		return instance;
	}

	/// <summary>
	/// Changes the speed by a delta in metres per second.
	/// </summary>
	public void ChangeSpeed(float fDelta)
	{
		Speed = speed + fDelta * GameSingleton.Instance.pathAdapter.meter2VisualPathIndex;
	}

	protected virtual void Awake()
	{
		m_transform = transform;
		if (m_trafficManager == null)
			m_trafficManager = GameSingleton.Instance.trafficManager;
	}

	protected virtual void FixedUpdate()
	{
		if (instance == null || instance.bubble == null)
			return;
		if (!instance.HasFlag(TrafficInstance.StateFlag.Stopped))
			instance.fBubblePathIndex += (instance.fLaneIndex >= 0f ? speed : -speed) * Time.deltaTime;
		UpdateWorldVehicle();
	}

	protected virtual void OnDestroy()
	{
		instance = null;
		m_trafficManager = null;
		m_prevPoint = null;
		m_nextPoint = null;
	}

	/// <summary>
	/// Places the transform on the road at the instance's bubble path index and lane, facing
	/// its direction of travel.
	/// </summary>
	protected void UpdateWorldVehicle()
	{
		if (instance == null || instance.bubble == null || instance.bubble.pathPoints == null)
			return;
		IList<PathPoint> pathPoints = instance.bubble.pathPoints;
		int nIndex = Mathf.Clamp((int)instance.fBubblePathIndex, 0, pathPoints.Count - 2);
		float fWeight = Mathf.Clamp01(instance.fBubblePathIndex - nIndex);
		m_prevPoint = pathPoints[nIndex];
		m_nextPoint = pathPoints[nIndex + 1];

		float fLaneWidth = m_trafficManager != null ? m_trafficManager.laneWidth : 3.5f;
		float fOffset = fLaneWidth * instance.fLaneIndex;
		Vector3 v3Prev = m_prevPoint.v3Position - fOffset * m_prevPoint.v3Left;
		Vector3 v3Next = m_nextPoint.v3Position - fOffset * m_nextPoint.v3Left;
		if (m_transform == null)
			m_transform = transform;
		m_transform.position = instance.bubble.v3Position + Vector3.Lerp(v3Prev, v3Next, fWeight);

		Vector3 v3Tangent = Vector3.Lerp(m_prevPoint.v3Tangent, m_nextPoint.v3Tangent, fWeight);
		if (instance.fLaneIndex < 0f)
			v3Tangent = -v3Tangent;
		m_transform.rotation = Quaternion.LookRotation(v3Tangent, Vector3.Lerp(m_prevPoint.v3Normal, m_nextPoint.v3Normal, fWeight));
	}
}
