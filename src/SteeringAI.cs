/*
 * Drives a traffic car whose steering runs in path space: Position reports x as the lane index and
 * z as the global path index, and orientation is kept in m_trafficRotation. Each FixedUpdate first
 * runs OldFixedUpdate. That step smooths the lane target, then either runs base steering and
 * places the transform by interpolating the bubble's path points (inside traffic) or advances the
 * path index at MaxSpeed (outside). UpdateTrafficVehicle then turns the offset of the separate
 * physics-driven visual body into a path-space Center. Bubble changes rebuild the containment
 * surface and the pathway.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnitySteer.Helpers;

[RequireComponent(typeof(Rigidbody))]
[RequireComponent(typeof(SteerForPathSimplified))]
[RequireComponent(typeof(SteerForContainment))]
[AddComponentMenu("Crazy Cars/AI/Steering")]
public class SteeringAI : lwSteer_AutonomousVehicle, IAI
{
	public AIVisual visual;

	/// <summary>
	/// Path points on either side of the current bubble path index, cached by UpdateWorldVehicle
	/// and read by Update and OldFixedUpdate.
	/// </summary>
	private PathPoint m_prevPoint;
	private PathPoint m_nextPoint;
	private SteerForContainment	m_steerForContainment;
	private SteerForPathSimplified m_steerForPath;
	private TrafficManager m_trafficManager;
	private TrafficPathway m_pathway;
	/// <summary>
	/// Whether the manager last reported this car inside traffic; only the transition into traffic
	/// registers the car with the manager.
	/// </summary>
	private bool m_isInsideTraffic;

	/// <summary>
	/// Orientation the steering base reads through right, up and forward; the transform's rotation
	/// is set separately from the path.
	/// </summary>
	Quaternion m_trafficRotation = Quaternion.identity;

	[SerializeField]
	float m_laneOffset;
	public float targetLaneIndex = 0.5f;
	public float startPathIndex = 10f;
	public float m_fTargetLaneCoef = 1f;

	// Accessors / Setters -----------------------------------------------------

	public TrafficPathway Pathway
	{
		get
		{
			return m_pathway;
		}
		set
		{
			// Forwards a new pathway to the path steering component; assigning the same pathway
			// again does nothing.
			if(m_pathway != value)
			{
				m_pathway = value;
				if(m_steerForPath)
				{
					m_steerForPath.Path = m_pathway;
				}
			}
		}
	}

	public TrafficInstance Instance
	{
		get; set;
	}

	public float GlobalPathIndex
	{
		get; set;
	}

	// SetTrafficBubble ---------------------------------------------------------

	public void SetTrafficBubble(TrafficBubble bubble)
	{
		// Acts only when the car has an instance and the bubble actually changes. Containment and
		// pathway are then rebuilt with the bubble's path point count minus three as the segment
		// count.
		TrafficInstance instance = Instance;
		if(instance != null)
		{
			if(instance.bubble != bubble)
			{
				instance.bubble = bubble;
				UpdateTrafficContainment(bubble.pathPoints.Count - 3, bubble.nGlobalBubbleIndex, bubble);
				UpdatePathWay(bubble.pathPoints.Count - 3, bubble.nGlobalBubbleIndex);
			}
		}
	}

	// IRadar
	public override IRadar Radar {
		get {
			// The TrafficRadar component is looked up on first access and cached in _radar.
			if (_radar == null) _radar = GetComponent<TrafficRadar>();
			return _radar;
		}
	}

	public override Vector3 Position
	{
		get
		{
			if(Instance != null)
			{
				// Path-space position: x is the lane index (fixed at 1 outside traffic) and z is
				// the global path index, both shifted by ScaledCenter.
				return new Vector3(m_isInsideTraffic ? Instance.fLaneIndex : 1f, 0f, GlobalPathIndex) + ScaledCenter;
			}
			else
			{
				Debug.LogError("Trying to get position of an AI without instance!!");
				return base.Position;
			}
		}
		set
		{
			if(Instance != null)
			{
				Vector3 v = value - ScaledCenter;
				Instance.fLaneIndex = v.x;
				// The bubble-local index carries a +1 that InsideTrafficUpdate subtracts again.
				// With 20 per bubble, bubble 2 and z = 45 give 45 + 1 - 40 = 6, and 40 + 6 - 1
				// recovers 45.
				Instance.fBubblePathIndex = v.z + 1f - Instance.bubble.nGlobalBubbleIndex * GameSingleton.Instance.trafficManager.PathIndexPerBubble;
				GlobalPathIndex = v.z;
			}
			else
			{
				Debug.LogError("Trying to set position of an AI without instance!!");
				base.Position = value;
			}
		}
	}

	public override Vector3 right
	{
		get
		{
			return m_trafficRotation * Vector3.right;
		}
		set
		{
			m_trafficRotation = Quaternion.FromToRotation(right, value);
		}
	}	

	public override Vector3 up
	{
		get
		{
			return m_trafficRotation * Vector3.up;
		}
		set
		{
			m_trafficRotation = Quaternion.FromToRotation(up, value);
		}
	}

	public override Vector3 forward
	{
		get
		{
			return m_trafficRotation * Vector3.forward;
		}
		set
		{
			m_trafficRotation = Quaternion.LookRotation(value, up);
		}
	}

	// Awake ---------------------------------------------------------------------------

	protected override void Awake()
	{
		base.Awake();
		// Both components must be fetched before Pathway is assigned, because the Pathway setter
		// forwards the new pathway to m_steerForPath.
		m_steerForContainment = GetComponent<SteerForContainment>();
		m_steerForPath = GetComponent<SteerForPathSimplified>();
		Pathway = new TrafficPathway();
		// visual is dereferenced without a null check here, so it must be assigned before Awake
		// runs.
		visual.vehicle = this;
	}

	// InitInstance -------------------------------------------------------------

	public void InitInstance(float fGlobalPathIndex, float fLaneIndex)
	{
		m_trafficManager = GameSingleton.Instance.trafficManager;
		startPathIndex = fGlobalPathIndex;
		// An existing instance is reused, so repeated calls only move the car; calling this before
		// Start also stops Start from applying its defaults.
		if(Instance == null)
		{
			TrafficInstance instance = new TrafficInstance();
			instance.nInitialLaneIndex = 0;
			Instance = instance;
		}
        int nPathIndexPerBubble = m_trafficManager.PathIndexPerBubble;
        // Wraps the global index into one bubble's range; for example, 45 with 20 per bubble gives
        // 5.
        float localPathIndex = Mathf.Repeat(fGlobalPathIndex, nPathIndexPerBubble);
        Instance.fBubblePathIndex = localPathIndex;
		Instance.fLaneIndex = fLaneIndex;

        GlobalPathIndex = fGlobalPathIndex;
		// Sync visual vehicle with actual vehicle.
		ProperInit();
	}

	private void ProperInit()
	{
		Rigidbody rb = rigidbody;
		// The logical body is moved only by code, so it is kinematic and has no gravity.
		rb.isKinematic = true;
		rb.useGravity = false;
        if(null != visual)
        {
			// The visual is frozen while one FixedUpdate places the logical transform, then
			// snapped to that pose and handed back to physics, so both bodies start aligned.
			visual.rigidbody.isKinematic = true;
			FixedUpdate();
			visual.transform.position = transform.position;
			visual.transform.rotation = transform.rotation;
			visual.rigidbody.isKinematic = false;
        }
	}

	// Use this for initialization
	protected override void Start()
	{
		base.Start();
		if(Instance == null)
		{
			InitInstance(startPathIndex, 0.5f);
		}
	}

	private void OnDestroy()
	{
		visual = null;
		Instance = null;
		m_prevPoint = null;
		m_nextPoint = null;
		m_pathway = null;
		m_steerForPath = null;
		m_trafficManager = null;
	}
	
	protected override void OnDrawGizmos()
	{
		if (_drawGizmos)
		{
			Gizmos.color = (Color.green+Color.blue)/2f;
			Gizmos.DrawWireSphere(transform.position, 1f);
		}
	}

	/// <summary>
	/// Apply a force after a collison from the player
	/// </summary>
	/// <param name="collision"></param>
	public void CollisionWithOtherVehicle(Collision collision)
	{
		// Pushes away from the other body with the collision's summed impact force, kept
		// horizontal and added to the base's initial force.
		Vector3 v = (transform.position-collision.transform.position).normalized*collision.impactForceSum.magnitude;
		v.y=0;
		m_v3InitialForce += v;
	}

	protected void OldFixedUpdate()
	{
		// Nothing runs until InitInstance has fetched the traffic manager.
		if(m_trafficManager == null)
		{
			return;
		}

		// Smooth target lane. 
		if(m_pathway != null && Instance != null)
		{
			// Moves dt * m_fTargetLaneCoef of the way toward the target lane; at 0.02 s with
			// coefficient 1, lane 0 heading for 0.5 gives 0.01.
			m_laneOffset = Mathf.Lerp(Instance.fLaneIndex, targetLaneIndex, Time.deltaTime * m_fTargetLaneCoef);
			if(m_nextPoint != null)
			{
				// Half the next point's width measured in lanes, minus the car's scaled length;
				// for example, width 8 and lane width 4 give 1 - ScaledLength.
				float fMaxOffset = 0.5f * m_nextPoint.fWidth / m_trafficManager.laneWidth - ScaledLength;
				m_laneOffset = Mathf.Clamp(m_laneOffset, -fMaxOffset, fMaxOffset);
			}
			m_pathway.firstPoint.x = m_laneOffset;
		}

		// Manage player.
		bool bIsInsideTraffic = m_trafficManager.IsInsideTraffic(this);
		
		// Leaving traffic runs the outside step in the same tick, while entering calls AddPNJ once
		// before the inside step.
		if(m_isInsideTraffic)
		{
			if(!bIsInsideTraffic)
			{
				m_isInsideTraffic = false;
				OutsideTrafficUpdate();
			}
			else
			{
				InsideTrafficUpdate();
			}
		}
		else
		{
			if(bIsInsideTraffic)
			{
				m_isInsideTraffic = true;
				m_trafficManager.AddPNJ(this);
				InsideTrafficUpdate();
			}
			else
			{
				OutsideTrafficUpdate();
			}
		}

		return;
	}

	protected override void FixedUpdate()
	{
		OldFixedUpdate();
		UpdateTrafficVehicle();
	}

	void Update()
	{
		if(m_isInsideTraffic && visual != null)
		{
			Vector3 v3VehicleDir = _transform.forward;
			Vector3 v3VisualDir = visual.transform.forward;
			// Signed yaw difference in degrees between the visual body and the logical car,
			// measured in the XZ plane.
			float fVisualAngle = Mathf.Rad2Deg * (Mathf.Atan2(v3VisualDir.z, v3VisualDir.x)-Mathf.Atan2(v3VehicleDir.z, v3VehicleDir.x));

			if(m_prevPoint != null && m_nextPoint != null)
			{
				// The car's speed scaled by the current segment's length sets the wheel spin.
				float fSteeringAngularSpeed = Speed * (m_nextPoint.v3Position - m_prevPoint.v3Position).magnitude;
				visual.UpdateWheelsRotation(fSteeringAngularSpeed, fVisualAngle);
			}
		}
	}

	// InsideTrafficUpdate -----------------------------------------------------

	void InsideTrafficUpdate()
	{
		// Base steering runs in path space first; the result is then mapped to world space and the
		// global index is rebuilt from the bubble-local one.
		base.FixedUpdate();
		
		UpdateWorldVehicle();
		GlobalPathIndex = Instance.bubble.nGlobalBubbleIndex * GameSingleton.Instance.trafficManager.PathIndexPerBubble + Instance.fBubblePathIndex - 1f;
	}

	// OutsideTrafficUpdate ----------------------------------------------------

	void OutsideTrafficUpdate()
	{
		// Outside traffic the car advances MaxSpeed path units per second, and integer division
		// picks the bubble it is in.
		GlobalPathIndex += MaxSpeed * Time.deltaTime;

		int nGlobalCurrentBubble = (int)(GlobalPathIndex / GameSingleton.Instance.trafficManager.PathIndexPerBubble);
		UpdateTrafficContainment(m_pathway.SegmentCount, nGlobalCurrentBubble, null);
		UpdatePathWay(m_pathway.SegmentCount, nGlobalCurrentBubble);
	}

	// UpdateTrafficContainment ------------------------------------------------

	void UpdateTrafficContainment(int nSegmentCount, int nGlobalBubbleIndex, TrafficBubble bubble)
	{
		// The containment origin is the bubble's start along z; outside traffic no bubble is
		// given, so no path points are passed.
		m_steerForContainment.Surface = new TrafficContainment(m_trafficManager.laneWidth, bubble != null ? bubble.pathPoints : null, nSegmentCount, nGlobalBubbleIndex * nSegmentCount * Vector3.forward);
	}
	
	// UpdatePathWay -----------------------------------------------------------

	void UpdatePathWay(int nSegmentCount, int nGlobalBubbleIndex)
	{
		// Puts the path start at the bubble origin with x set to targetLaneIndex; OldFixedUpdate
		// later overwrites x with the smoothed lane.
		Vector3 v3Target = nGlobalBubbleIndex * nSegmentCount * Vector3.forward;
		v3Target.x = targetLaneIndex;
		m_pathway.SegmentCount = nSegmentCount;
		m_pathway.firstPoint = v3Target;
	}

	// UpdateTrafficVehicle ----------------------------------------------------

	protected void UpdateTrafficVehicle()
	{
		if(Instance != null)
		{
            if(null != visual)
            {
			    Transform trans = visual.transform;
			    Vector3 v = trans.position - _transform.position;
			    // Projects the visual's offset onto the car's axes: sideways in lanes, and forward
			    // converted from metres to path index units.
			    float x = Vector3.Dot(v, _transform.right) / m_trafficManager.laneWidth;
			    float z = Vector3.Dot(v, _transform.forward) * GameSingleton.Instance.pathAdapter.meter2VisualPathIndex;
			    Center = new Vector3(x, 0f, z);
            }
            else
            {
                Center = Vector3.zero;
            }
		}
	}

	// UpdateWorldVehicle ------------------------------------------------------

	protected void UpdateWorldVehicle()
	{
		if(Instance != null)
		{
			IList<PathPoint> pathPoints = Instance.bubble.pathPoints;
			if(pathPoints != null)
			{
				// The integer part selects the segment, and pathIndex + 1 must also exist, so the
				// index must stay below Count - 1.
				int pathIndex = (int)Instance.fBubblePathIndex;

				if(pathIndex < 0 || pathIndex >= pathPoints.Count - 1)
				{
					Debug.LogWarning("nPathIndex " + pathIndex + " / " + pathPoints.Count);
					Debug.LogWarning("UpdateWorldVehicle: invalid bubble path index.");
					return;
				}
                // Cache the points.
                m_prevPoint = pathPoints[pathIndex];
                m_nextPoint = pathPoints[pathIndex + 1];

				UpdateWorldPosition(pathIndex);
				UpdateWorldRotation(pathIndex);
			}
		}
	}

	// UpdateWorldPosition -----------------------------------------------------

	void UpdateWorldPosition(int nPathIndex)
	{
		if(nPathIndex < 0)
		{
			Debug.LogError("UpdatePosition: invalid bubble path index.");
			return;
		}

		// The fractional part blends the two points; an index of 6.25 puts the car a quarter of
		// the way from point 6 to point 7.
		float fWeight = Instance.fBubblePathIndex - nPathIndex;
		Vector3 v3Position = Instance.bubble.v3Position + Vector3.Lerp(ComputeRelativePosition(m_prevPoint), ComputeRelativePosition(m_nextPoint), fWeight);

		_transform.position = v3Position;
	}
	
	// UpdateWorldRotation -----------------------------------------------------

	void UpdateWorldRotation(int nPathIndex)
	{
		float fWeight 			= Instance.fBubblePathIndex - nPathIndex;
		// Tangent and normal are blended with the same weight to give the forward and up
		// directions.
		Quaternion qRotation 	= Quaternion.LookRotation(Vector3.Lerp(m_prevPoint.v3Tangent, m_nextPoint.v3Tangent, fWeight), 
		                                       				  Vector3.Lerp(m_prevPoint.v3Normal, m_nextPoint.v3Normal, fWeight));

		_transform.rotation 	= qRotation;
	}
	
	// ComputeRelativePosition -------------------------------------------------

	Vector3 ComputeRelativePosition(PathPoint pathPoint)
	{
		// Lane offset in world units, applied against v3Left; a lane width of 4 and lane 0.5 give
		// 2 units opposite v3Left.
		float fOffset = m_trafficManager.laneWidth * Instance.fLaneIndex;
		return pathPoint.v3Position - fOffset * pathPoint.v3Left;
	}
}
