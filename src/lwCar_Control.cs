using UnityEngine;

/// <summary>
/// Drives a car through its four WheelColliders. Each physics step it turns ThrottleAxis into
/// motor torque (motorForceFactor m/s² at full throttle, spread over the four wheels) or, when
/// reversing the throttle while rolling forward, into brake torque (brakeForceFactor); steers the
/// front wheels by SteeringAxis × steerMax; sets the sideways grip of the front and rear wheels;
/// and applies air drag, reduced while the car flies (m_bReduceFlyDrag). Below launchSpeed any
/// throttle gives the full motor force, so that a part-pressed pedal pulls away.
/// The anti-roll bars of both axles are made here when the prefab has none.
/// </summary>
[RequireComponent(typeof(Rigidbody))]
public class lwCar_Control : MonoBehaviour
{
	public lwCar_Wheel WheelFL;
	public lwCar_Wheel WheelFR;
	public lwCar_Wheel WheelRL;
	public lwCar_Wheel WheelRR;

	public lwCar_AntiRollBar AntiRollFront;
	public lwCar_AntiRollBar AntiRollRear;

	public Transform CenterOfMass;

	// Inputs, -1..1 (throttle below 0 brakes, then reverses).
	public float SteeringAxis = 0f;
	public float ThrottleAxis = 0f;

	// Tuning written by lwCar_Gameplay every physics step.
	public float steerMax = 20f;
	public float motorForceFactor = 10f;
	public float brakeForceFactor = 4f;
	public float frontSidewaysGrip = 0.7f;
	public float rearSidewaysGrip = 0.9f;
	public bool m_bReduceFlyDrag = false;

	public float brakeScale = 3f;
	public float reverseMaxSpeed = 10f;
	public float launchSpeed = 1f;
	public float airDrag = 0.0004f;
	public float flyDragRatio = 0.25f;
	public float espYawDamping = 4f;

	private Rigidbody m_Body;
	private lwCar_Settings m_Settings;

	private void Awake()
	{
		m_Body = rigidbody;
		m_Settings = GetComponent<lwCar_Settings>();

		if (AntiRollFront == null)
		{
			AntiRollFront = gameObject.AddComponent<lwCar_AntiRollBar>();
		}
		if (AntiRollRear == null)
		{
			AntiRollRear = gameObject.AddComponent<lwCar_AntiRollBar>();
		}
	}

	private void Start()
	{
		if (m_Body == null)
		{
			m_Body = rigidbody;
		}
		// Bars without wheels take the wheels of their axle.
		if (AntiRollFront.WheelL == null) AntiRollFront.WheelL = WheelFL;
		if (AntiRollFront.WheelR == null) AntiRollFront.WheelR = WheelFR;
		if (AntiRollRear.WheelL == null) AntiRollRear.WheelL = WheelRL;
		if (AntiRollRear.WheelR == null) AntiRollRear.WheelR = WheelRR;

		if (CenterOfMass != null)
		{
			m_Body.centerOfMass = transform.InverseTransformPoint(CenterOfMass.position);
		}
	}

	private void FixedUpdate()
	{
		float fForwardSpeed = Vector3.Dot(m_Body.velocity, transform.forward);
		float fThrottle = Mathf.Clamp(ThrottleAxis, -1f, 1f);
		float fSteering = Mathf.Clamp(SteeringAxis, -1f, 1f);

		// Accelerations (m/s²) asked of the wheels.
		float fMotor = 0f;
		float fBrake = 0f;
		if (fThrottle > 0f)
		{
			// A grounded car slower than 0.1 m/s is held in place each step (lwCar_Gameplay), so
			// pulling away takes the full force; once rolling, the force follows the pedal.
			fMotor = (fForwardSpeed < launchSpeed ? 1f : fThrottle) * motorForceFactor;
		}
		else if (fThrottle < 0f)
		{
			if (fForwardSpeed > 1f)
			{
				fBrake = -fThrottle * brakeForceFactor * brakeScale;
			}
			else if (fForwardSpeed > -reverseMaxSpeed)
			{
				fMotor = fThrottle * Mathf.Max(motorForceFactor, 0f);
			}
		}

		float fSteerAngle = fSteering * steerMax;
		DriveWheel(WheelFL, fMotor, fBrake, fSteerAngle, frontSidewaysGrip);
		DriveWheel(WheelFR, fMotor, fBrake, fSteerAngle, frontSidewaysGrip);
		DriveWheel(WheelRL, fMotor, fBrake, 0f, rearSidewaysGrip);
		DriveWheel(WheelRR, fMotor, fBrake, 0f, rearSidewaysGrip);

		// Air drag grows with the square of speed; it is lighter in the air.
		Vector3 v3Velocity = m_Body.velocity;
		float fDrag = airDrag * (m_bReduceFlyDrag ? flyDragRatio : 1f);
		m_Body.AddForce(-v3Velocity * v3Velocity.magnitude * fDrag * m_Body.mass);

		// Stability control: on the ground, yaw that the steering does not ask for dies out.
		if (m_Settings != null && m_Settings.esp && !m_bReduceFlyDrag && Mathf.Abs(fSteering) < 0.05f)
		{
			Vector3 v3LocalAngular = transform.InverseTransformDirection(m_Body.angularVelocity);
			v3LocalAngular.y *= Mathf.Clamp01(1f - espYawDamping * Time.deltaTime);
			m_Body.angularVelocity = transform.TransformDirection(v3LocalAngular);
		}
	}

	private void DriveWheel(lwCar_Wheel wheel, float fMotor, float fBrake, float fSteerAngle, float fGrip)
	{
		if (wheel == null)
		{
			return;
		}
		WheelCollider wc = wheel.getWheelCollider();
		if (wc == null)
		{
			return;
		}

		// A quarter of the car's mass per wheel: torque = acceleration × mass × radius / 4.
		float fTorquePerAccel = m_Body.mass * wc.radius * 0.25f;
		wc.motorTorque = fMotor * fTorquePerAccel;
		wc.brakeTorque = fBrake * fTorquePerAccel;
		wc.steerAngle = fSteerAngle;

		WheelFrictionCurve sideways = wc.sidewaysFriction;
		sideways.stiffness = fGrip;
		wc.sidewaysFriction = sideways;
	}
}
