/*
 * Links a traffic vehicle's physics body to the player's car. FixedUpdate shifts a three-step
 * history of velocity, angular velocity, position and rotation, with the newest at index 0. While
 * a player car, recognised by its lwCar_Gameplay component, touches the body with reduceImpact on,
 * the collision callbacks pass the change in forward speed between the last two steps to the
 * vehicle's ChangeSpeed. Crash raises CollisionEnterEvent once and moves the object to the
 * CollidingTraffic layer.
 */
using UnityEngine;

[RequireComponent(typeof(BoxCollider))]
[AddComponentMenu ("Crazy Cars/Traffic/Traffic Collider")]
public class TrafficCollider : MonoBehaviour, ICutSceneable
{
	public delegate void CollisionEnterDelegate(TrafficVehicleBase vehicle);
	public event CollisionEnterDelegate CollisionEnterEvent;

	private TrafficVehicleBase m_vehicle;
	private Transform m_transform;
	public float m_fColliderWidth;
	[SerializeField]
	private bool m_bTestJointAcceleration;
	public bool reduceImpact = true;
	private float m_fSpeedDelta = 0;
	
	public bool bUsedInCutScene
	{
		get; set;
	}

	/// <summary>
	/// The previous v3 previous frame velocity.
	/// </summary>
	public Vector3[] v3PrevFrameVelocity { get; private set; }
	
	/// <summary>
	/// The previous v3 previous frame angular v.
	/// </summary>
	public Vector3[] v3PrevFrameAngularV { get; private set; }
	
	/// <summary>
	/// The previous v3 previous frame position.
	/// </summary>
	public Vector3[] v3PrevFramePosition { get; private set; }
	
	/// <summary>
	/// The previous q previous frame rotation.
	/// </summary>
	public Quaternion[] qPrevFrameRotation { get; private set; }

// ############ Public interface ############
	public TrafficVehicleBase vehicle
	{
		set
		{
			// The centre of mass is reset only when a different vehicle is assigned.
			if(m_vehicle != value)
			{
				m_vehicle = value;
				rigidbody.centerOfMass = Vector3.zero;
			}
		}
		get
		{
			return m_vehicle;
		}
	}



// ################# Messages ################

	void Awake()
	{
		m_transform = transform;
		bUsedInCutScene = false;
		v3PrevFrameVelocity = new Vector3[3];
		v3PrevFrameAngularV = new Vector3[3];
		v3PrevFramePosition = new Vector3[3];
		qPrevFrameRotation = new Quaternion[3];
	}

	void Start()
	{
		rigidbody.centerOfMass = Vector3.zero;
		// Half the box's local x size: a box 2 wide gives 1.
		m_fColliderWidth = GetComponent<BoxCollider>().size.x / 2;
	}

	void OnDestroy()
	{
		m_vehicle = null;
		m_transform = null;
	}

	/// <summary>
	/// Entries shift oldest first, [2] from [1] and then [1] from [0], so no sample is overwritten
	/// before it moves.
	/// </summary>
	void FixedUpdate()
	{
		// History update
		v3PrevFrameVelocity[2] = v3PrevFrameVelocity[1];
		v3PrevFrameAngularV[2] = v3PrevFrameAngularV[1];
		v3PrevFramePosition[2] = v3PrevFramePosition[1];
		qPrevFrameRotation[2] = qPrevFrameRotation[1];
		
		v3PrevFrameVelocity[1] = v3PrevFrameVelocity[0];
		v3PrevFrameAngularV[1] = v3PrevFrameAngularV[0];
		v3PrevFramePosition[1] = v3PrevFramePosition[0];
		qPrevFrameRotation[1] = qPrevFrameRotation[0];
		
		v3PrevFrameVelocity[0] = rigidbody.velocity;
		v3PrevFrameAngularV[0] = rigidbody.angularVelocity;
		v3PrevFramePosition[0] = m_transform.position;
		qPrevFrameRotation[0] = m_transform.rotation;
	}

	void OnCollisionEnter( Collision collision )
	{
		if(collision.rigidbody == null || !m_vehicle)
			return;

		bool bIsPlayer = collision.rigidbody.GetComponent<lwCar_Gameplay>() != null;

		// The speed test is armed only for a player car with reduceImpact on and a vehicle set,
		// and any other body that enters disarms it; on exit, only a player leaving disarms it.
		if(!bIsPlayer || !reduceImpact)
		{
			m_bTestJointAcceleration = false;
			return;
		}

		m_bTestJointAcceleration = true;
	}

	void OnCollisionExit( Collision collision )
	{
		if(collision.rigidbody == null)
			return;

		bool bIsPlayer = collision.rigidbody.GetComponent<lwCar_Gameplay>() != null;

		if(!bIsPlayer)
			return;

		m_bTestJointAcceleration = false;
	}

	void OnCollisionStay( Collision collision )
	{
		Rigidbody body = collision.rigidbody;
		if(body == null)
			return;

		bool bIsPlayer = body.GetComponent<lwCar_Gameplay>() != null;
		if(!bIsPlayer || !reduceImpact)
			return;

		if(!m_vehicle)
			return;

		if(m_bTestJointAcceleration)
		{
			// speed change
			m_fSpeedDelta = Vector3.Dot(v3PrevFrameVelocity[0] - v3PrevFrameVelocity[1], m_transform.forward);
			// Forward part of the velocity change between the last two physics steps. If the speed
			// falls from 10 to 8 the change is -2, so the vehicle gets +2 when it is ahead of the
			// player along its own forward (fSide > 0) and -2 when behind.
			float fSpeedDelta = Mathf.Abs(m_fSpeedDelta);
			
			float fSide = Vector3.Dot(m_transform.position - body.transform.position, m_transform.forward);
			
			m_vehicle.ChangeSpeed(fSide > 0 ? fSpeedDelta : -fSpeedDelta);
		}
	}

// ################# Utility ################

	public void Crash()
	{
		// The cut-scene flag makes this run once, and it is set before the event fires, so
		// handlers already see the vehicle as crashed.
		if(bUsedInCutScene == false)
		{
			if(vehicle != null)
			{
				TrafficSFX trafficSFX = vehicle.gameObject.GetComponent<TrafficSFX>();
				if(trafficSFX != null)
				{
					trafficSFX.StopKlaxon();
				}
			}

			bUsedInCutScene = true;

			if (CollisionEnterEvent != null)
				CollisionEnterEvent(vehicle);

			gameObject.layer = LayerMask.NameToLayer("CollidingTraffic");
		}
	}
}
