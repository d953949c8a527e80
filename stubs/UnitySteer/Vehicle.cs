// Stand-in for the UnitySteer library's Vehicle base class, written for this game's scripts.
using UnityEngine;
using UnitySteer.Helpers;

// A steered body: its position and heading (virtual, so a subclass may keep them in another
// space than the transform's), its speed and size. AutonomousVehicle moves it.
public abstract class Vehicle : MonoBehaviour, IVehicle
{
	[SerializeField]
	protected float _maxSpeed = 10f;
	[SerializeField]
	protected float _maxForce = 10f;
	[SerializeField]
	protected float _mass = 1f;
	// Centre and length of the vehicle in its own units, before scaling.
	[SerializeField]
	protected Vector3 _center;
	[SerializeField]
	protected float _length = 0.5f;
	[SerializeField]
	protected bool _drawGizmos;

	protected Transform _transform;
	protected IRadar _radar;

	float _speed;
	bool _canMove = true;

	public float Speed
	{
		get { return _speed; }
		set { _speed = Mathf.Max(0f, value); }
	}

	public float MaxSpeed
	{
		get { return _maxSpeed; }
		set { _maxSpeed = Mathf.Max(0f, value); }
	}

	public float MaxForce
	{
		get { return _maxForce; }
		set { _maxForce = Mathf.Max(0f, value); }
	}

	// While false the vehicle does not move and its speed is 0.
	public bool CanMove
	{
		get { return _canMove; }
		set { _canMove = value; }
	}

	public Vector3 Center
	{
		get { return _center; }
		set { _center = value; }
	}

	public Vector3 ScaledCenter
	{
		get { return Vector3.Scale(_center, Scale); }
	}

	public float ScaledLength
	{
		get { return _length * Scale.z; }
	}

	public Vector3 Velocity
	{
		get { return forward * _speed; }
	}

	public virtual IRadar Radar
	{
		get { return _radar; }
	}

	public virtual Vector3 Position
	{
		get { return Frame.position; }
		set { Frame.position = value; }
	}

	public virtual Vector3 forward
	{
		get { return Frame.forward; }
		set { Frame.rotation = Quaternion.LookRotation(value, Frame.up); }
	}

	public virtual Vector3 right
	{
		get { return Frame.right; }
		set { Frame.rotation = Quaternion.FromToRotation(Frame.right, value) * Frame.rotation; }
	}

	public virtual Vector3 up
	{
		get { return Frame.up; }
		set { Frame.rotation = Quaternion.FromToRotation(Frame.up, value) * Frame.rotation; }
	}

	public Vector3 PredictFuturePosition(float predictionTime)
	{
		return Position + Velocity * predictionTime;
	}

	// The force that turns the current velocity into one toward target at MaxSpeed.
	public Vector3 GetSeekVector(Vector3 target)
	{
		Vector3 offset = target - Position;
		float distance = offset.magnitude;
		if (distance < 1e-5f) return Vector3.zero;
		return offset * (_maxSpeed / distance) - Velocity;
	}

	Transform Frame
	{
		get
		{
			if (_transform == null) _transform = transform;
			return _transform;
		}
	}

	Vector3 Scale
	{
		get { return Frame.lossyScale; }
	}

	protected virtual void Awake()
	{
		_transform = transform;
	}

	protected virtual void Start()
	{
	}

	protected virtual void OnDrawGizmos()
	{
	}
}
