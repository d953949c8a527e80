using UnityEngine;

/// <summary>
/// Block whose rigidbody motion over the last three physics steps is kept for code that needs
/// recent velocity or pose.
/// </summary>
[RequireComponent(typeof(BoxCollider))]
[AddComponentMenu ("Crazy Cars/Traffic/Police Block Collider")]
public class PoliceBlockCollider : MonoBehaviour, ICutSceneable
{
	/// <summary>
	/// Box collider of this block
	/// </summary>
	public BoxCollider boxCollider
	{
		get; private set;
	}
	/// <summary>
	/// The Center of mass of the block
	/// </summary>
	public Transform centerOfMass
	{
		get; private set;
	}

	/// <summary>
	/// Is the block used by a cut scene (AI has no control of it)
	/// </summary>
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

	private Rigidbody m_rigidbody;
	private Transform m_transform;

	/// <summary>
	/// The history arrays hold three entries, index 0 newest; they start zeroed, so the first two
	/// steps read zero history.
	/// </summary>
	void Awake ()
	{
		boxCollider = GetComponent<BoxCollider>();
		centerOfMass = transform.Find("CoM");
		bUsedInCutScene = false;

		v3PrevFrameVelocity = new Vector3[3];
		v3PrevFrameAngularV = new Vector3[3];
		v3PrevFramePosition = new Vector3[3];
		qPrevFrameRotation = new Quaternion[3];

		// Cached once so FixedUpdate avoids the component lookups on every physics step.
		m_rigidbody = rigidbody;
		m_transform = transform;
	}

	void OnDestroy()
	{
		boxCollider = null;
		centerOfMass = null;
		m_rigidbody = null;
		m_transform = null;
	}

	/// <summary>
	/// Shift before writing: moving 1 to 2 first, then 0 to 1, keeps each older value from being
	/// overwritten before it is copied.
	/// </summary>
	void FixedUpdate ()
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
		
		v3PrevFrameVelocity[0] = m_rigidbody.velocity;
		v3PrevFrameAngularV[0] = m_rigidbody.angularVelocity;
		v3PrevFramePosition[0] = m_transform.position;
		qPrevFrameRotation[0] = m_transform.rotation;
	}
}
