/*
 * Runs the player car's race logic on top of the wheel physics held by its sibling car components.
 * Each rendered frame, Update reads input according to the game phase and starts a faded respawn
 * when the car is stuck upside down, spinning, driving the wrong way or fallen below the road. It
 * then runs boost and scores drifts, jumps, backtracking, high speed and AI suction into stats,
 * HUD messages and the game context. Each physics step, FixedUpdate sets brake and motor factors,
 * decides grounding from suspension extension, applies air, down, steering and boost forces and
 * calls Drift. It then shifts a three-slot history of motion that the collision handlers read to
 * decide whether an impact is a crash. Awake must run before any collision or trigger callback,
 * and DynRoad must be assigned before the first Update, which uses it without a null check.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;


///<summary>
/// This class describes all the gameplay logic associated with the car.
///</summary>
[RequireComponent(typeof(lwCar_Control), typeof(lwCar_Settings), typeof(lwCar_Upgrades))]
[RequireComponent(typeof(lwCar_FX))]
[RequireComponent(typeof(Rigidbody))]
[AddComponentMenu("Crazy Cars/Car/Gameplay")]
public class lwCar_Gameplay : MonoBehaviour, IKinematic, ICutSceneable
{
	public Transform FixedCamPos;
	public Transform FixedCamPosFront;
	public Transform FixedCamRetro;
	public Transform FixedCamProfile;
	/// <summary>
	/// When true, the crash tests still run, but they skip GameState.Crash and the crash counters
	/// and return false, so the caller plays only a shock effect.
	/// </summary>
	public bool NoCrash = false;
	/// <summary>
	/// Torque scales used after 0.5 s in the air; each is multiplied by the steering or throttle
	/// axis, the step time and the mass.
	/// </summary>
	public float AirControlYaw = 20;
	public float AirControlPitch = 0;
	
	/// <summary>
	/// Seconds of continuous wrong-way driving before Update forces a respawn.
	/// </summary>
	private const float m_fWrongWayDurationBound = 5f;
	
	//Cached references
	private lwCar_FX		m_CarFX;
	private lwCar_Settings	m_CarSettings;
	/// <summary>
	/// May be null; every use in this class checks it first.
	/// </summary>
	public lwCar_Stats		m_Stats;
	private lwCar_Upgrades	m_Upgrades;
	
	/// <summary>
	/// Recomputed on every Update by Boost or BoostMulti and read by FixedUpdate to push the car
	/// forward.
	/// </summary>
	public bool isBoosting = false;
	/// <summary>
	/// Per-second rate at which the visual root's fake drift yaw and roll ease toward their
	/// targets.
	/// </summary>
	public float FakeDriftDamping = 2;
	public float NormalSteerMax = 20;
	public float DriftSteerMax = 20;
	/// <summary>
	/// Visual yaw and roll reached at FakeDriftAmount 1 with full steering; both scale linearly
	/// with each factor.
	/// </summary>
	public float FakeDriftMaxYAngle = 30;
	public float FakeDriftMaxZAngle = 4;
	public bool isInSuction = false;
	
	private Hud		m_Hud = null;
	/// <summary>
	/// The boost speed limit is MaxBoostSpeed plus the Turbo upgrade times TurboExtraSpeed; for
	/// example, Turbo 2 gives 80 + 40 = 120 m/s, and the force per unit of Turbo grows by
	/// TurboExtraForce in the same way.
	/// </summary>
	public float MaxBoostSpeed = 80;
	public float BoostForce = 1000;
	public float TurboExtraSpeed = 20;
	public float TurboExtraForce = 500;
	/// <summary>
	/// Boost bar as a fraction, with 1 meaning full; consumption subtracts without clamping, so it
	/// can dip just below 0 for a frame, which Boost and BoostMulti use to trigger a refill.
	/// </summary>
	private float BoostReserve = 0.5f;
	/// <summary>
	/// Per-second gain summed in Boost; it survives to the usage step, where a positive value lets
	/// a full-bar boost refill for free.
	/// </summary>
	private float m_boostGain = 0;
	private bool m_bPrevBoostInput = false;
	private bool m_bBoostInput = false;
	private bool m_bDriftInput = false;
	/// <summary>
	/// Set on the frame the boost button goes down while the bar is exactly 1, and cleared on
	/// release or whenever boosting is not possible.
	/// </summary>
	public bool m_bBoostingOnFullBar = true;
	private float m_fUsedBoostDuringRace = 0;
	
	private int MaxExtraBoostCount = 2;
	private int ExtraBoostCount = 2;
	/// <summary>
	/// BoostMulti compares these two values, the reserve at the end of each of the last two calls,
	/// to tell whether the bar is rising or falling.
	/// </summary>
	private float m_fPrevBoostValue = 0;
	private float m_fCurrentBoostValue = 0.5f;
	/// <summary>
	/// After the bar runs dry, boosting is locked for boostOutDuration seconds from this time;
	/// negative infinity means no lockout at start.
	/// </summary>
	private float lastBoostOutTime = float.NegativeInfinity;
	public float boostOutDuration = 1.0f;
	
	/// <summary>
	/// Speed in m/s, written at the start of each physics step and read through speed everywhere
	/// else.
	/// </summary>
	public float velocityMagnitude = 0;
	
	/// <summary>
	/// Three-slot history of rigidbody state written at the end of each FixedUpdate: index 0 is the
	/// latest step, and 1 and 2 are older ones.
	/// </summary>
	public Vector3[]	v3PrevFrameVelocity { get; private set; }
	public Vector3[]	v3PrevFrameAngularV { get; private set; }
	public Vector3[]	v3PrevFramePosition { get; private set;	}
	public Quaternion[]	qPrevFrameRotation { get; private set; }
	
	/// <summary>
	/// The wrong-way state of the previous frame, so the HUD banner is shown or hidden only when
	/// the state changes.
	/// </summary>
	private bool m_bWasInWrongWay = false;
	
	public float speed
	{
		get { return velocityMagnitude; }
	}
	
	/// <summary>
	/// Velocity direction, updated in Drift only while speed is at least 0.1 m/s; HandleAISuction
	/// casts along it, so a stopped car keeps the last direction.
	/// </summary>
	private Vector3 normalizedVelocity = Vector3.zero;
	private bool goodWay = true;
	/// <summary>
	/// Cosine between the car's forward axis and the road direction: 1 when aligned, -1 when
	/// reversed; Drift derives goodWay from its sign.
	/// </summary>
	public float roadForwardDot = 1.0f;
	
	public float driftDuration { get; private set; }
	public float driftVelAngle { get; private set;	}
	
	/// <summary>
	/// AI collider currently held by the suction cast; while it is set, FixedUpdate pushes the car
	/// forward and Boost adds stick gain.
	/// </summary>
	private Collider 		StickedAI = null;
	private AIVisual 		StickedAIVis = null;
	
	public float	m_fSuctionCapsLength = 15;
	public float	m_fSuctionCapsRadius = 0.5f;
	public bool		m_bNeedStickRaycast = false;
	public float	m_fSuctionForce = 100;
	public float	m_fSuctionActivationTime = 0.5f;
	
	/// <summary>
	/// Seconds spent ungrounded; the landing sound needs more than 0.3 s and air torque starts
	/// after 0.5 s.
	/// </summary>
	public float JumpDuration = 0;
	
	public float	m_fStickDuration = 0;
	
	/// <summary>
	/// Running reward messages are throttled: each next-show time starts at 0.1 s into the event
	/// and advances by 0.1 s per message, so at most one message appears per 0.1 s of drift, air or
	/// suction time.
	/// </summary>
	private static float MIN_TIME_TO_SHOW_MESSAGE_DRIFT = 0.1f;
	private float m_fNextShowDriftTime = float.NegativeInfinity;
	private static float MIN_TIME_TO_SHOW_MESSAGE_JUMP = 0.1f;
	private float m_fNextShowJumpTime = float.NegativeInfinity;
	private static float MIN_TIME_TO_SHOW_MESSAGE_SUCTION = 0.1f;
	private float m_fNextShowSuctionTime = float.NegativeInfinity;
	
	/// <summary>
	/// Must be assigned before the first Update, which reads it without a null check.
	/// </summary>
	public DynamicRoad	DynRoad;
	
	public lwCar_Control CarControl { get; private set; }
	
	private GameConfig	m_gConfig;
	
	/// <summary>
	/// Ramp between 0 and 1 that rises by 1 per second while drift conditions hold and falls by 4
	/// per second otherwise; a value of 0.25 drains back to 0 in 0.0625 s.
	/// </summary>
	public float FakeDriftAmount { get; private set; }
	
	private bool m_bUsedInCutScene = false;
	
	/// <summary>
	/// While true, the HUD shows the crash graphic, Update zeroes all input and FixedUpdate returns
	/// at once; Awake sets it before the HUD exists, so only the field changes then.
	/// </summary>
	public bool bUsedInCutScene
	{
		get { return m_bUsedInCutScene; }
		set
		{
			m_bUsedInCutScene = value;
			if (m_Hud != null)
			{
				if (m_bUsedInCutScene)
					m_Hud.ShowGFX(Hud.GFX.CRASH);
				else
					m_Hud.HideGFX();
			}
		}
	}
	
	private bool m_bCountingDriftDistance = false;
	private bool m_bCountingAirDistance = false;
	private bool m_bCountingBackTrackDuration = false;
	private bool m_bCountingHighSpeedDuration = false;
	private float m_fDriftDistance;
	private float m_fAirDistance;
	private float m_fAirDuration;
	private float m_fBackTrackDuration;
	private float m_fHighSpeedDuration;
	
	/// <summary>
	/// Speed along the road recorded on grounded steps without drift input; while drifting, a
	/// forward push restores up to this speed.
	/// </summary>
	private float velocityBeforeDrift;
	public bool isDrifting = false;
	public bool isGrounded = false;
	public bool isJumping = false;
	public bool isBackTrack = false;
	/// <summary>
	/// When drift input ends, grip eases from the values held at that moment to 0.7 front and 0.9
	/// rear over the ramp duration: 0.125 s after a drift or 0.25 s after landing from the air.
	/// </summary>
	private float m_fFrictionRampAccu = 0;
	private float m_fFrictionRampDuration = 0.125f;
	private float m_fFrontFrictionRampStart = 0;
	private float m_fRearFrictionRampStart = 0;
	private bool m_bFrictionRampStart = false;
	
	/// <summary>
	/// Finite-difference velocity from rigidbody positions between physics steps; Respawn resets
	/// the previous position, so a teleport produces no spike.
	/// </summary>
	public Vector3 kinematicVelocity { get; private set;	}
	public float kinematicVelocitySqrMagnitude { get; private set; }
	
	public Transform VisualRoot;
	
	/// <summary>
	/// Seconds each respawn condition has held; each resets to 0 as soon as its condition fails.
	/// </summary>
	private float upsideDownDuration = 0;
	private float highAngVelDuration = 0;
	private float wrongWayDuration = 0;
	private float m_fLastDodgeTime = 0;
	
	/// <summary>
	/// Incremented on each wall-layer contact start and decremented on each end, floored at 0 and
	/// reset by Respawn; while it is nonzero, drift is blocked and the anti-flip check runs.
	/// </summary>
	public int CollidingWallsCount { get; private set; }
	
	/// <summary>
	/// Fetched in Start without a null check and written each physics step, so the GameObject needs
	/// a ConstantForce.
	/// </summary>
	private ConstantForce m_force;
	
	/// <summary>
	/// Restored to the rigidbody at the start of every physics step.
	/// </summary>
	private float defaultAngularDrag = 0;
	
	/// <summary>
	/// When false, Drift only toggles ESP from the drift input and skips all fake drift and grip
	/// handling.
	/// </summary>
	public bool newDrift = true;
	
	/// <summary>
	/// Half-width of the car's central strip; contacts closer to the centreline than this count as
	/// head-on. Start sets it to the front-right wheel's local x times the tolerance, so a wheel at
	/// x 0.8 gives 0.56, or 0.48 with bullbars.
	/// </summary>
	private float MaxAbsX = 0;
	private float Xtolerance = 0.7f;
	private float XtoleranceBull = 0.6f;
	
	/// <summary>
	/// Rigidbody position at the end of the last physics step, used for kinematicVelocity and to
	/// pin the car when it is nearly stopped.
	/// </summary>
	private Vector3 m_v3PreviousPosition = Vector3.zero;
	
	private LayerMask	m_nDodgeLayer = 0;
	/// <summary>
	/// Dodge chain multiplier; it grows while dodges come within 3 s of each other.
	/// </summary>
	private int m_nDodgeMultiplicator = 1;

	public bool isSmoking = false;
	/// <summary>
	/// Number of AIs currently smoked and their summed smoke time, paid out once the count returns
	/// to 0.
	/// </summary>
	private int	m_nSmokedAiCount = 0;
	private float m_fSmokedAiDurationAccum = 0;
	
	private GameState	m_GameState;
	
	/// <summary>
	/// FixedUpdate maps km/h from 50 to NormalMaxSpeed onto t from 0 to 1; at 36 m/s (129.6 km/h),
	/// t = 79.6 / 200 = 0.398, so the brake factor is 4 - 2.5 * 0.398 ≈ 3.0.
	/// </summary>
	public float NormalMaxSpeed = 250;
	public float LowSpeedBrakeForce = 4;
	public float HighSpeedBrakeForce = 1.5f;
	public float LowSpeedMotorForce = 10;
	public float HighSpeedMotorForce = 2;

	/// <summary>
	/// While seeking, OnCollisionEnter only waits for a wall hit (when no rigidbody is set) or a
	/// hit by m_ReplayRigidbody, stores the contacts, sets m_bReplayHit and stops seeking.
	/// </summary>
	public bool m_bIsSeekingReplayHit = false;
	public Rigidbody m_ReplayRigidbody;
	public bool m_bReplayHit = false;
	public Collider m_DodgingCollider;
	/// <summary>
	/// Latest contacts against walls or traffic; cleared when contact ends, on a crash-grade impact
	/// and at respawn.
	/// </summary>
	public ContactPoint[] contacts { get; private set; }
	
	/// <summary>
	/// Number of dodge-layer colliders inside the dodge trigger; respawn protection lasts while it
	/// is above 0.
	/// </summary>
	private int m_nColliderCountInTrigger = 0;
	private bool m_bCollidingTruck = false;
	
	/// <summary>
	/// Lateral road speed and wall contact count from the previous physics step, used to detect a
	/// sudden sideways kick off a wall.
	/// </summary>
	private float PrevLateralVel;
	private int PrevCollidingWallsCount;
	
	/// <summary>
	/// Enter arms the bonus for 1.5 s and freezes the controls; Activate pays truckCash only if the
	/// bonus is still armed, then disarms it and grants an extra boost; Test starts the stuck-drag
	/// coroutine once per stay.
	/// </summary>
	public void BonusTruckTriggerEnter(BonusTruckTrigger.TriggerEvent triggerEvent, Collider truckTrigger)
	{
		lwCar_FX playerSound = null;
		switch (triggerEvent)
		{
		case BonusTruckTrigger.TriggerEvent.Enter :
			m_bCollidingTruck = true;
			if (!m_bIsBonusTriggered)
			{
				m_bIsBonusTriggered = true;
				// The coroutine disarms the bonus after 1.5 s, so the Activate zone must be
				// reached within that window to pay.
				StartCoroutine(IgnoreBonusAfterDelay());
			}
			playerSound = GetComponent<lwCar_FX>();
			if (playerSound != null)
				playerSound.PlaySFX(CLIP.TRUCK_ENTER);
			break;
		
		case BonusTruckTrigger.TriggerEvent.Activate :
			if (m_bIsBonusTriggered)
			{
				if (m_Hud)
				{
					m_Hud.ShowFinalRewardMessage(Stats.Truck, Mathf.FloorToInt(m_gConfig.truckCash), 100);
				}
				if (m_Stats)
				{
					m_Stats.AddStats(Stats.Truck, m_gConfig.truckCash);
				}
				playerSound = GetComponent<lwCar_FX>();
				if (playerSound != null)
				{
					playerSound.PlaySFX(CLIP.GAIN_BOOST, false, true);
					YeahRandom(playerSound);
					playerSound.PlayOneShotSFX(CLIP.TRUCK_QUIT);
					playerSound.PlayOneShotSFX(CLIP.CASH);
				}
				GameContext gContext = GameSingleton.Instance.context;
				gContext.UpdateIncTruckBonusCount();
				m_bIsBonusTriggered = false;
				
				// Extra boosts are capped: at 2 of 2 the count stays at 2.
				if (ExtraBoostCount < MaxExtraBoostCount)
					ExtraBoostCount++;
			}
			break;
		
		case BonusTruckTrigger.TriggerEvent.Test :
			if (!m_bTestCarStuck)
			{
				m_bTestCarStuck = true;
				StartCoroutine(TestCarStuck());
			}
			break;
		
		default:
			Debug.LogError("Unhandled bonus truck trigger event!");
			break;
		}
	}
	/// <summary>
	/// In the Enter zone, rotation and both velocities ease toward the truck; in the Activate zone
	/// only the velocities do.
	/// </summary>
	public void BonusTruckTriggerStay(BonusTruckTrigger.TriggerEvent triggerEvent, Collider truckTrigger)
	{
		if (truckTrigger != null)
		{
			switch (triggerEvent)
			{
			case BonusTruckTrigger.TriggerEvent.Enter :
				PatchWhenOverBonusTruck(truckTrigger.transform, true, true, true);
				break;
			
			case BonusTruckTrigger.TriggerEvent.Activate :
				PatchWhenOverBonusTruck(truckTrigger.transform, false, true, true);
				break;
			
			case BonusTruckTrigger.TriggerEvent.Test :
				break;
			
			default:
				Debug.LogError("Unhandled bonus truck trigger event!");
				break;
			}
		}
	}
	/// <summary>
	/// Exiting the Activate zone changes nothing; the armed bonus ends through payout or the 1.5 s
	/// timeout.
	/// </summary>
	public void BonusTruckTriggerExit(BonusTruckTrigger.TriggerEvent triggerEvent, Collider truckTrigger)
	{
		switch (triggerEvent)
		{
		case BonusTruckTrigger.TriggerEvent.Enter :
			m_bCollidingTruck = false;
			break;
		
		case BonusTruckTrigger.TriggerEvent.Test :
			m_bTestCarStuck = false;
			break;
		
		default:
			break;
		}
	}
	
	/// <summary>
	/// Uses deltaTime as the lerp factor, so at 60 fps each call closes about 1/60 of the remaining
	/// gap. The linear patch needs more than 50 m/s along the truck's forward axis, in either
	/// direction, from the latest recorded velocity, and keeps only that component.
	/// </summary>
	private void PatchWhenOverBonusTruck(Transform truckTriggerTransform, bool bPatchRotation, bool bPatchLinearVelocity, bool bPatchAngularVelocity)
	{
		float fDot = Vector3.Dot(v3PrevFrameVelocity[0], truckTriggerTransform.forward);
		
		if (bPatchRotation)
			m_transform.rotation = Quaternion.Lerp(m_transform.rotation, truckTriggerTransform.rotation, Time.deltaTime);
		
		if (bPatchLinearVelocity && Mathf.Abs(fDot) > 50)
		{
			Vector3 v3TargetVelocity = fDot * truckTriggerTransform.forward;
			m_rigidbody.velocity = Vector3.Lerp(m_rigidbody.velocity, v3TargetVelocity, Time.deltaTime);
		}
		
		if (bPatchAngularVelocity)
			m_rigidbody.angularVelocity = Vector3.Lerp(m_rigidbody.angularVelocity, Vector3.zero, Time.deltaTime);
	}
	
	Rigidbody m_rigidbody;
	Transform m_transform;
	
	private bool m_bIsBonusTriggered;
	
	private const float MaxTimeBeforeActivation = 1.5f;
	/// <summary>
	/// Ends early if a payout already cleared the flag; in either case the flag is false when it
	/// finishes.
	/// </summary>
	private System.Collections.IEnumerator IgnoreBonusAfterDelay()
	{
		float fElapsedTime = 0f;
		while (fElapsedTime < MaxTimeBeforeActivation && m_bIsBonusTriggered)
		{
			fElapsedTime += Time.deltaTime;
			yield return null;
		}
		m_bIsBonusTriggered = false;
	}
	
	private bool m_bTestCarStuck;
	/// <summary>
	/// Raises drag by 2 per second while the car stays in the Test zone (1.5 s gives drag 3) and
	/// restores the earlier drag once Exit clears the flag.
	/// </summary>
	private System.Collections.IEnumerator TestCarStuck()
	{
		float fElapsedTime = 0f;
		float fPrevDrag = rigidbody.drag;
		
		while (m_bTestCarStuck)
		{
			fElapsedTime += Time.deltaTime;
			if (fElapsedTime > 0f)
			{
				rigidbody.drag = fElapsedTime * 2f;
			}
			yield return new WaitForFixedUpdate();
		}
		
		rigidbody.drag = fPrevDrag;
	}
	
	/// <summary>
	/// Replay seeking short-circuits everything else. Otherwise, wall-layer hits go through the
	/// obstacle or wall crash test, and traffic-layer hits go to the traffic, police block or AI
	/// test, in that order. A shock effect plays only when the test declares no crash.
	/// </summary>
	private void OnCollisionEnter(Collision collision)
	{
		if (m_bIsSeekingReplayHit)
		{
			if (m_ReplayRigidbody == null)
			{
				// Layer test: the bit for the hit object's layer must be set in the mask.
				if (((1 << collision.gameObject.layer) & m_gConfig.wallsLayerMask) > 0)
				{
					contacts = collision.contacts;
					m_bReplayHit = true;
					m_bIsSeekingReplayHit = false;
				}
			}
			else if (m_ReplayRigidbody == collision.rigidbody)
			{
				contacts = collision.contacts;
				m_bReplayHit = true;
				m_bIsSeekingReplayHit = false;
			}
			return ;
		}
		
		if (((1 << collision.gameObject.layer) & m_gConfig.wallsLayerMask) > 0)
		{
			CollidingWallsCount++;

			contacts = collision.contacts;
			
			RoadObstacle obs = collision.gameObject.GetComponent<RoadObstacle>();
			if (obs)
			{
				if (!CollisionWithObstacle(collision, obs.transform, obs.type))
					m_CarFX.OnCollision(lwCar_FX.ShockType.Obstacle, collision.impactForceSum);
			}
			else
			{
				if (CollisionWithWalls(collision) == false)
				{
					lwCar_FX.ShockType type = lwCar_FX.ShockType.None;
					if (GameSingleton.Instance.pathAdapter.IsInsideTunnel)
						type = lwCar_FX.ShockType.Tunnel;
					else
						type = lwCar_FX.ShockType.Wall;
					
					m_CarFX.OnCollision(type, collision.impactForceSum);
				}
			}
		}
		else if (((1 << collision.gameObject.layer) & m_gConfig.trafficLayerMask) > 0)
		{
			contacts = collision.contacts;
			
			// Stops here when there are no contacts, since the handlers below average over the
			// contact count and index contact 0.
			if (collision.contacts.Length <= 0)
				return;
			
			GameObject collisionGO = collision.gameObject;
			
			TrafficCollider tCollider = collisionGO.GetComponent<TrafficCollider>();
			if (tCollider)
			{
				if (!CollisionWithTraffic(collision, tCollider))
					m_CarFX.OnCollision(lwCar_FX.ShockType.Car, collision.impactForceSum);
			}
			else
			{
				PoliceBlockCollider pbCollider = collisionGO.GetComponent<PoliceBlockCollider>();
				if (pbCollider)
				{
					if (!CollisionWithPolice(collision, pbCollider))
						m_CarFX.OnCollision(lwCar_FX.ShockType.Car, collision.impactForceSum);
				}
				else
				{
					AICollider aiCollider = collisionGO.GetComponent<AICollider>();
					if (aiCollider)
					{
						if (!CollisionWithObstacle(collision, aiCollider.transform, Obstacle.Accident))
							m_CarFX.OnCollision(lwCar_FX.ShockType.Car, collision.impactForceSum);
					}
				}
			}
		}
	}
	
	/// <summary>
	/// A crash needs more than 30 m/s along the obstacle's forward axis, in either direction, from
	/// the velocity one step before the latest. It also needs the averaged contact point inside the
	/// car's central strip, unless the type is Accident, which the AI path passes, so any fast AI
	/// hit crashes. Returns true only when a crash is declared.
	/// </summary>
	private bool CollisionWithObstacle(Collision collision, Transform obstacle, Obstacle type)
	{
		float fSpeedAlongObstacle = Vector3.Dot(v3PrevFrameVelocity[1], obstacle.forward);
		if (Mathf.Abs(fSpeedAlongObstacle) > 30f)
		{
			Vector3 v3Point = Vector3.zero;
			foreach(ContactPoint cp in collision.contacts)
			{
				v3Point += cp.point;
			}
			v3Point /= collision.contacts.Length;
			
			Vector3 v3PointRelativeToCar = m_transform.InverseTransformPoint(v3Point);
			bool CloseEnough = Mathf.Abs(v3PointRelativeToCar.x) < MaxAbsX;
			
			if (CloseEnough || type == Obstacle.Accident)
			{
				if (!NoCrash)
				{
					GameSingleton.Instance.gameState.Crash(m_transform, null, collision.contacts[0].point, collision.relativeVelocity, false);
					if (m_Stats)
					{
						m_Stats.AddCrash();
					}
					GameContext gContext = GameSingleton.Instance.context;
					gContext.UpdateIncCrashCount();
					return true;
				}
			}
		}
		return false;
	}
	
	/// <summary>
	/// Requires a squared relative speed above 1000 (about 31.6 m/s). A crash follows if the
	/// contact is in the car's central strip, more than 0.75 ahead of the block's origin, or the
	/// block is turned away from the car's heading by more than about 36.9° on a side hit or about
	/// 53.1° on a rear hit.
	/// </summary>
	private bool CollisionWithPolice(Collision collision, PoliceBlockCollider policeBlock)
	{
		if (collision.relativeVelocity.sqrMagnitude > 1000f)
		{
			Vector3 v3Point = Vector3.zero;
			Vector3 averageNormal = Vector3.zero;
			foreach (ContactPoint cp in collision.contacts)
			{
				v3Point += cp.point;
				
				// Each normal is flipped as needed so that it points toward the car before it is
				// summed.
				if (Vector3.Dot(m_transform.position - cp.point, cp.normal) > 0)
				{
					averageNormal += cp.normal;
				}
				else
				{
					averageNormal -= cp.normal;
				}
			}
			v3Point /= collision.contacts.Length;
			averageNormal /= collision.contacts.Length;
			

			float dot = Vector3.Dot(policeBlock.transform.forward, transform.forward);
			float absDot = Mathf.Abs(dot);
			
			Vector3 v3PointRelativePolice = policeBlock.transform.InverseTransformPoint(v3Point);
			Vector3 v3PointRelativeCar = m_transform.InverseTransformPoint(v3Point);
			
			bool carCloseEnough = Mathf.Abs(v3PointRelativeCar.x) < MaxAbsX;
			bool pinchCollision = v3PointRelativePolice.z > 0.75f;
			bool backCollision = v3PointRelativePolice.z < -0.75f;
			// absDot below 0.8 means more than about 36.9° between the headings; below 0.6 means
			// more than about 53.1°.
			bool otherCarGoToGoodWay = absDot < 0.8f;
			bool otherCarIsGoodWay = absDot < 0.6f;
			
			if (carCloseEnough || pinchCollision || ((!backCollision && otherCarGoToGoodWay) || (backCollision && otherCarIsGoodWay)))
			{				
				// The impulse equals minus the velocity, so the velocity drops by velocity divided
				// by mass; it and the contact clear happen even with NoCrash set.
				m_rigidbody.AddForce(-m_rigidbody.velocity, ForceMode.Impulse);
				contacts = null;
				if (!NoCrash)
				{
					m_GameState.Crash(m_transform, policeBlock.transform, v3Point, collision.relativeVelocity, false);
					if (m_Stats)
					{
						m_Stats.AddCrash();
					}
					GameContext gContext = GameSingleton.Instance.context;
					gContext.UpdateIncCrashCount();
					return true;
				}
			}
		}
		return false;
	}
	
	/// <summary>
	/// Requires a squared relative speed above 2000 (about 44.7 m/s). Besides the two central-strip
	/// tests, a crash follows when the contact lies on the same world side of both cars'
	/// centrelines, so a side-by-side scrape, whose contact sits between the centrelines, does not
	/// crash.
	/// </summary>
	private bool CollisionWithTraffic(Collision collision, TrafficCollider trafficCollider)
	{		
		GameObject collidedGo = collision.gameObject;
		
		Vector3 v3Point = Vector3.zero;
		Vector3 averageNormal = Vector3.zero;
		foreach (ContactPoint cp in collision.contacts)
		{
			v3Point += cp.point;

			if (Vector3.Dot(m_transform.position - cp.point, cp.normal) > 0)
			{
				averageNormal += cp.normal;
			}
			else
			{
				averageNormal -= cp.normal;
			}
		}
		v3Point /= collision.contacts.Length;
		averageNormal /= collision.contacts.Length;

		if (collision.relativeVelocity.sqrMagnitude > 2000f)
		{
			// Headings more than 90° apart mark the traffic car as going the other way; its local
			// left then mirrors ours, so the side test flips.
			bool bWrongWay = (Vector3.Dot(m_transform.forward, collidedGo.transform.forward) < 0f);
			
			Vector3 v3PointOnOtherCar = collidedGo.transform.InverseTransformPoint(v3Point);
			bool bPointXOnOtherCarIsLeft = v3PointOnOtherCar.x < 0f;
			
			Vector3 v3PointOnThisCar = m_transform.InverseTransformPoint(v3Point);
			bool bPointXOnThisCarIsLeft = v3PointOnThisCar.x < 0f;
			
			bool bCloseEnough = Mathf.Abs(v3PointOnThisCar.x) < MaxAbsX ||
								Mathf.Abs(v3PointOnOtherCar.x) < trafficCollider.m_fColliderWidth * 0.8f ||
								(bWrongWay && (bPointXOnOtherCarIsLeft != bPointXOnThisCarIsLeft)) ||
								(!bWrongWay && (bPointXOnOtherCarIsLeft == bPointXOnThisCarIsLeft));
			
			if (bCloseEnough)
			{				
				m_rigidbody.AddForce(-m_rigidbody.velocity, ForceMode.Impulse);
				contacts = null;
				if (!NoCrash)
				{
					// The traffic car is crashed before the game state records the crash against
					// it.
					trafficCollider.Crash();
					m_GameState.Crash(m_transform, collidedGo.transform, v3Point, collision.relativeVelocity, true);
					if (m_Stats)
					{
						m_Stats.AddCrash();
					}
					GameContext gContext = GameSingleton.Instance.context;
					gContext.UpdateIncCrashCount();
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// The car crashes when it is grounded, its lateral road speed two steps back exceeds 100 km/h
	/// (about 27.8 m/s), and its right axis is more than 30° off the road's left axis. Otherwise, a
	/// jump of more than 5 rad/s in angular velocity since that step starts the anti-flip
	/// correction.
	/// </summary>
	private bool CollisionWithWalls(Collision collision)
	{
		PathPoint currentPathPoint = GameSingleton.Instance.dynamicRoad.PlayerPathPoint;
		
		float fUpDot = Mathf.Abs(Vector3.Dot(currentPathPoint.v3Left, m_transform.right));
		float fRelSpeedDot = Vector3.Dot(v3PrevFrameVelocity[2], currentPathPoint.v3Left);

		if (isGrounded &&
			Mathf.Abs(fRelSpeedDot) * 3.6f > 100f &&
			Mathf.Acos(fUpDot) > 30f * Mathf.Deg2Rad)
		{
			if (!NoCrash)
			{
				m_GameState.Crash(m_transform, null, collision.contacts[0].point, collision.relativeVelocity, false);
				if (m_Stats)
				{
					m_Stats.AddCrash();
				}
				GameContext gContext = GameSingleton.Instance.context;
				gContext.UpdateIncCrashCount();
				return true;
			}
		}
		else if ((v3PrevFrameAngularV[2] - m_rigidbody.angularVelocity).magnitude > 5f)
		{
			StartCoroutine(AntiFlipperV2());
		}
		
		return false;
	}

	/// <summary>
	/// Keeps the stored contacts current for as long as a wall or traffic contact lasts.
	/// </summary>
	private void OnCollisionStay(Collision collision)
	{
		if ((((1 << collision.gameObject.layer) & m_gConfig.wallsLayerMask) > 0) ||
			(((1 << collision.gameObject.layer) & m_gConfig.trafficLayerMask) > 0))
		{
			contacts = collision.contacts;
		}
	}
	
	private void OnCollisionExit(Collision collision)
	{
		if (((1 << collision.gameObject.layer) & m_gConfig.wallsLayerMask) > 0)
		{
			CollidingWallsCount--;
			
			if (CollidingWallsCount <= 0)
			{
				CollidingWallsCount = 0;
				contacts = null;
			}
		}
		else if (((1 << collision.gameObject.layer) & m_gConfig.trafficLayerMask) > 0)
		{
			contacts = null;
		}
	}
	
	/// <summary>
	/// History arrays and cached transform and rigidbody are set here, before Start, so that early
	/// collision callbacks and coroutines can use them.
	/// </summary>
	void Awake()
	{
		bUsedInCutScene = false;
		v3PrevFrameVelocity = new Vector3[3];
		v3PrevFrameAngularV = new Vector3[3];
		v3PrevFramePosition = new Vector3[3];
		qPrevFrameRotation = new Quaternion[3];
		m_rigidbody = rigidbody;
		m_transform = transform;
	}
	
	// Use this for initialization
	void Start()
	{
        GameSingleton gameSing = GameSingleton.Instance;
        m_gConfig = gameSing.config;
		if (GameSingleton.Instance.context.raceMode == RaceMode.Multi)
		{
			ExtraBoostCount = MaxExtraBoostCount;
			BoostReserve = 1;
		}
		else
		{
			ExtraBoostCount = m_gConfig.startExtraBoostCount;
		}
		// Layers whose colliders count for dodges and for respawn protection.
		m_nDodgeLayer = (1 << LayerMask.NameToLayer("Traffic") | 1 << LayerMask.NameToLayer("AI") | 1 << LayerMask.NameToLayer("CollidingTraffic"));

		m_CarFX = GetComponent<lwCar_FX>();
		CarControl = GetComponent<lwCar_Control>();
		m_CarSettings = GetComponent<lwCar_Settings>();
		m_Stats = GetComponent<lwCar_Stats>();
		m_Upgrades = GetComponent<lwCar_Upgrades>();

		if (VisualRoot == null)
			Debug.LogError("VisualRoot not found !!!");

		// Saved so that FixedUpdate can restore the angular drag every step.
		defaultAngularDrag = m_rigidbody.angularDrag;

		m_v3PreviousPosition = m_transform.position;

        float tolerance = Xtolerance;

        if (m_Upgrades.IsBullbarsEquiped)
            tolerance = XtoleranceBull;

        // For example, a front-right wheel at local x 0.8 with tolerance 0.7 gives MaxAbsX = 0.56.
        MaxAbsX = CarControl.WheelFR.transform.localPosition.x * tolerance;

        m_GameState = GameSingleton.Instance.gameState;

        m_force = this.gameObject.GetComponent<ConstantForce>();
		
		m_fUsedBoostDuringRace = 0;
    }
	
	private void OnDestroy() {
		contacts = null;
		DynRoad = null;
		CarControl = null;
		m_CarFX = null;
		m_CarSettings = null;
		m_DodgingCollider = null;
		m_force = null;
		m_GameState = null;
		m_gConfig = null;
		m_Hud = null;
		m_ReplayRigidbody = null;
		m_rigidbody = null;
		m_Stats = null;
		m_transform = null;
		m_Upgrades = null;
		StickedAI = null;
		StickedAIVis = null;
		VisualRoot = null;
	}
	#region Setters & Getters
	
	/// <summary>
	/// The HUD is optional for most paths, but FadedRespawn calls it directly, so it must be set
	/// before any respawn.
	/// </summary>
	public void SetHud(Hud hud)
	{
		m_Hud = hud;
	}
	#endregion
	
	/// <summary>
	/// Disables the four wheel colliders and the lwCar_Control component.
	/// </summary>
	public void TogglePhysx(bool off)
	{
		CarControl.WheelFL.getWheelCollider().enabled = false;
		CarControl.WheelFR.getWheelCollider().enabled = false;
		CarControl.WheelRL.getWheelCollider().enabled = false;
		CarControl.WheelRR.getWheelCollider().enabled = false;
		CarControl.enabled = false;
	}
	
	// Set for the whole fade, so a condition that lasts through it asks for no second respawn.
	private bool m_bIsRespawning = false;

	/// <summary>
	/// Fades to white over 0.25 s, respawns, then fades back. With bNextValideSpawn, used by the
	/// debug T key, it steps the road forward and respawns 32 times, moving 32 spawn steps ahead;
	/// traffic is told after each respawn.
	/// </summary>
	public IEnumerator FadedRespawn(bool bNextValideSpawn)
	{
		m_bIsRespawning = true;
		yield return StartCoroutine(m_Hud.FadeOut(0.25f, Color.white));

		int nRespawnCount = bNextValideSpawn ? 32 : 1;

		for (int i = 0; i < nRespawnCount; i++)
		{
			if (bNextValideSpawn)
				DynRoad.GoForward();
			Vector3 spawnPos;
			Quaternion spawnRot;
			DynRoad.GetValidSpawn(out spawnPos, out spawnRot);
			Respawn(spawnPos, spawnRot);
			GameSingleton.Instance.trafficManager.PlayerRespawned();
		}

		yield return StartCoroutine(m_Hud.FadeIn(0.25f, Color.white));
		m_bIsRespawning = false;
	}
	
	/// <summary>
	/// Teleports the car and clears its motion, scoring counters and wall contacts; drift or air in
	/// progress is dropped without payout. The previous position is set first, so kinematicVelocity
	/// and the stop pinning ignore the jump.
	/// </summary>
	public void Respawn(Vector3 position, Quaternion rotation)
	{
		m_v3PreviousPosition = position;
		m_transform.rotation = rotation;
		m_transform.position = position;
		m_rigidbody.angularVelocity = Vector3.zero;
		m_rigidbody.velocity = Vector3.zero;
		m_CarFX.m_ThrottleAxis = 0;
		isDrifting = false;
		isSmoking = false;
		m_bCountingDriftDistance = false;
		m_fDriftDistance = 0;
		driftDuration = 0;
		m_bCountingAirDistance = false;
		m_fAirDistance = 0;
		m_fAirDuration = 0;
		m_bCountingBackTrackDuration = false;
		m_fBackTrackDuration = 0;
		m_bCountingHighSpeedDuration = false;
		m_fHighSpeedDuration = 0;
		
		contacts = null;
		CollidingWallsCount = 0;
		
		StartCoroutine(RespawnInvulnerability());
	}
	
	private float m_fRespawnInvulnerabilityMinDuration = 1f;
	
	/// <summary>
	/// Blinks the car and moves capsule colliders from the FairingWalls layer to FairingOnlyWalls.
	/// The protection lasts at least 1 s and then until no dodge-layer collider remains in the
	/// dodge trigger, after which the layers are restored.
	/// </summary>
	public IEnumerator RespawnInvulnerability()
	{
		lwCar_Custom custo = GetComponent<lwCar_Custom>();
		StartCoroutine(custo.RespawnBlink());
		
		CapsuleCollider[] capsules = GetComponentsInChildren<CapsuleCollider>();

		int layerToDisable = LayerMask.NameToLayer("FairingWalls");
		int tempLayer = LayerMask.NameToLayer("FairingOnlyWalls");
		foreach (CapsuleCollider caps in capsules)
		{
			if (caps.gameObject.layer == layerToDisable)
			{
				caps.gameObject.layer = tempLayer;
			}
		}

		float timeAccu = 0.0f;
		m_nColliderCountInTrigger = 0;
		
		while (timeAccu < m_fRespawnInvulnerabilityMinDuration || m_nColliderCountInTrigger > 0)
		{
			// Fires only on the step that crosses 3 s, forcing the trigger count to 0 so that the
			// loop can end.
			if (timeAccu <= 3f && timeAccu + Time.deltaTime > 3f)
			{
				Debug.LogWarning("m_nColliderCountInTrigger bug !");
				m_nColliderCountInTrigger = 0;
			}
			
			timeAccu += Time.deltaTime;
			yield return new WaitForFixedUpdate();
		}
		
		custo.StopRespawnBlink();
		
		foreach (CapsuleCollider caps in capsules)
		{
			if (caps.gameObject.layer == tempLayer)
			{
				caps.gameObject.layer = layerToDisable;
			}
		}
	}
	
	// Update is called once per frame
	void Update()
	{
		// Skipped while the game is paused.
		if (Time.timeScale == 0.0f)
			return ;

		// A roll between 80° and 280° counts as upside down, but only while speed squared is under
		// 10 (about 3.16 m/s); 1 s of this triggers a respawn.
		float fRepeatEulerAngleZ = Mathf.Repeat(m_transform.rotation.eulerAngles.z, 360f);

		if ((fRepeatEulerAngleZ > 80f) && (fRepeatEulerAngleZ < 280f))
		{
			if (m_rigidbody.velocity.sqrMagnitude < 10.0f)
			{
				upsideDownDuration += Time.deltaTime;
			}
			else
			{
				upsideDownDuration = 0;
			}
		}
		else
		{
			upsideDownDuration = 0;
		}

		// Squared angular speed above 6 (about 2.45 rad/s) held for 2 s triggers a respawn.
		if (m_rigidbody.angularVelocity.sqrMagnitude > 6f)
		{
			highAngVelDuration += Time.deltaTime;
		}
		else
		{
			highAngVelDuration = 0;
		}

		// Wrong-way time accumulates only outside the editor, and only while moving against the
		// road direction with goodWay false.
		if (!Application.isEditor)
		{
			float fWrongWayDotForwardVel = Vector3.Dot(m_rigidbody.velocity, DynRoad.currentWorldRoadDirection);
			if ((fWrongWayDotForwardVel < -0.01f) && (!goodWay))
			{
				wrongWayDuration += Time.deltaTime;
			}
			else
			{
				wrongWayDuration = 0;
			}
		}

		if (m_Hud != null)
		{
			if (m_bWasInWrongWay)
			{
				if ( goodWay && m_Hud.IsGFXShowed(Hud.GFX.WRONG_WAY))
				{
					m_Hud.HideGFX();
				}
			}
			else
			{
				if (!goodWay && !m_Hud.IsGFXShowed(Hud.GFX.CRASH))
				{
					m_Hud.ShowGFX(Hud.GFX.WRONG_WAY);
				}
			}
			m_bWasInWrongWay = !goodWay;
		}

		PathPoint ppp = DynRoad.PlayerPathPoint;
		// Lowest edge height of a banked road: a 12 m wide road with a left axis y of 0.5 puts its
		// low edge 3 below the centre, and the car respawns 5 below that.
		float fKillY = ppp.v3Position.y - Mathf.Abs(0.5f * ppp.fWidth * ppp.v3Left.y);
		
		// Signed offset along the road's left axis. Backtrack turns on beyond 0.1 and off below
		// -0.1, so jitter near the centre line does not toggle it.
		float fPositionRelativeRoadRightDistanceToCenter = Vector3.Dot(m_transform.position - ppp.v3Position, ppp.v3Left);
		if (!isBackTrack)
		{
			if (fPositionRelativeRoadRightDistanceToCenter > 0.1f)
			{
				isBackTrack = true;
			}
		}
		else
		{
			if (fPositionRelativeRoadRightDistanceToCenter < -0.1f)
			{
				isBackTrack = false;
			}
		}
		
		// && binds tighter than ||, so only the Respawn button checks the cut-scene flag; none of
		// the conditions act during EndOfRace or while a fade is already running.
		if (GameSingleton.Instance.gameState.phase != GameState.Phase.EndOfRace && !m_bIsRespawning &&
			(Input.GetButtonDown("Respawn") && !m_bUsedInCutScene ||
			(wrongWayDuration > m_fWrongWayDurationBound) ||
			highAngVelDuration > 2 ||
			upsideDownDuration > 1 ||
			m_transform.position.y < fKillY - 5))
		{
			StartCoroutine(FadedRespawn(false));
		}

		if (Debug.isDebugBuild && Input.GetKeyDown(KeyCode.T))
		{
			StartCoroutine(FadedRespawn(true));
		}

		if (!m_bUsedInCutScene)
			StandardControl();
		else
		{
			CarControl.SteeringAxis = 0f;
			CarControl.ThrottleAxis = 0f;
			m_bBoostInput = false;
			m_bDriftInput = false;
		}
		

		// Runs after StandardControl so that it overrides player input; the freeze ends once the
		// car is grounded with speed under 1 m/s.
		if (m_bCollidingTruck)
		{
			CarControl.ThrottleAxis = 0;
			CarControl.SteeringAxis = 0;
			if (isGrounded)
			{
				if (m_rigidbody.velocity.sqrMagnitude < 1)
				{
					m_bCollidingTruck = false;
				}
			}
		}
		
		if (GameSingleton.Instance.context.raceMode == RaceMode.Multi)
			BoostMulti();
		else
			Boost();
		
		MeasureTotalDistance();
		MeasureDriftAir();
		MeasureBackTrackDuration();
		MeasureHighSpeedDuration();
		
		if (GameSingleton.Instance.context.raceMode != RaceMode.Multi)
			HandleAISuction();

        // The bar is clamped because consumption can leave it slightly negative.
        if (m_Hud)
        {
            float currSpeed = Mathf.Floor(velocityMagnitude);
            m_Hud.SetHudInfo(Mathf.Clamp01(BoostReserve), ExtraBoostCount, currSpeed);
        }

		// Debug toggle for full automatic throttle in Racing.
		if (Debug.isDebugBuild && Input.GetKeyDown(KeyCode.A))
		{
			m_bAutomaticMove = !m_bAutomaticMove;
		}
	}
	private bool m_bAutomaticMove = false;
	
	/// <summary>
	/// Uses the speed of the last physics step times the frame time.
	/// </summary>
	private void MeasureTotalDistance()
	{
		float fDistanceFramed = speed * Time.deltaTime;
		GameContext gContext = GameSingleton.Instance.context;
		gContext.UpdateTotalDistance(fDistanceFramed);
	}
	
	
	/// <summary>
	/// The first drift or air frame only arms its counter, and distance adds from the next frame.
	/// Cash is distance times the per-meter rate: 40 m at 2 per meter pays 80. The final HUD
	/// message always shows, the reward text only above the minimum (twice the minimum for jumps),
	/// and stats get the unfloored value.
	/// </summary>
	private void MeasureDriftAir()
	{
		if (isDrifting)
		{
			if (!m_bCountingDriftDistance)
			{
				m_bCountingDriftDistance = true;
				m_fDriftDistance = 0;
				driftDuration = 0;
				m_fNextShowDriftTime = MIN_TIME_TO_SHOW_MESSAGE_DRIFT;
			}
			else
			{
				m_fDriftDistance += speed * Time.deltaTime;
				driftDuration += Time.deltaTime;
				
				float fCash = m_fDriftDistance * m_gConfig.driftCashPerMeter;
				if (m_Hud != null && !m_bUsedInCutScene && Mathf.FloorToInt(fCash) > Hud.MINIMUM_CASH && driftDuration >= m_fNextShowDriftTime)
				{
					m_Hud.ShowRewardMessage(Stats.Drift, Mathf.FloorToInt(fCash), driftDuration*30);
					m_fNextShowDriftTime += MIN_TIME_TO_SHOW_MESSAGE_DRIFT;
				}
			}
		}
		else
		{
			if (m_bCountingDriftDistance)
			{
				m_bCountingDriftDistance = false;
				
				float fCash = m_fDriftDistance * m_gConfig.driftCashPerMeter;
				if (m_Hud != null)
				{
					m_Hud.ShowFinalRewardMessage(Stats.Drift, Mathf.FloorToInt(fCash), driftDuration*30);
					
					if (Mathf.FloorToInt(fCash) > Hud.MINIMUM_CASH)
					{
						m_Hud.ShowRewardsText(Stats.Drift, Mathf.FloorToInt(fCash));
					}
				}
				if (m_Stats != null)
				{
					m_Stats.AddStats(Stats.Drift, fCash);
				}
				if (m_CarFX != null && fCash >= Hud.MINIMUM_CASH)
				{
					m_CarFX.PlayOneShotSFX(CLIP.CASH);
				}
				
				GameContext gContext = GameSingleton.Instance.context;
				gContext.UpdateDriftDistance(m_fDriftDistance);
			}
			
			m_fDriftDistance = 0;
			driftDuration = 0;
		}
		
		if (!isGrounded)
		{
			// Leaving the ground cancels the drift flag; the drift block above has already run
			// this frame, so that drift is paid on the next frame.
			if (isDrifting)
			{
				isDrifting = false;
			}
			if (!m_bCountingAirDistance)
			{
				m_bCountingAirDistance = true;
				m_fAirDistance = 0;
				m_fAirDuration = 0;
				m_fNextShowJumpTime = MIN_TIME_TO_SHOW_MESSAGE_JUMP;
			}
			else
			{
				m_fAirDistance += speed * Time.deltaTime;
				m_fAirDuration += Time.deltaTime;
				
				float fCash = m_fAirDistance * m_gConfig.jumpCashPerMeter;
				if (m_Hud != null && !m_bUsedInCutScene && Mathf.FloorToInt(fCash) > Hud.MINIMUM_CASH && m_fAirDuration >= m_fNextShowJumpTime)
				{
					m_Hud.ShowRewardMessage(Stats.Jump, Mathf.FloorToInt(fCash), m_fAirDuration*30);
					m_fNextShowJumpTime += MIN_TIME_TO_SHOW_MESSAGE_JUMP;
				}
			}
		}
		else
		{
			if (m_bCountingAirDistance)
			{
				m_bCountingAirDistance = false;
				
				float fCash = m_fAirDistance * m_gConfig.jumpCashPerMeter;
				if (m_Hud)
				{
					m_Hud.ShowFinalRewardMessage(Stats.Jump, Mathf.FloorToInt(fCash), m_fAirDuration*30);
					
					if (Mathf.FloorToInt(fCash) > Hud.MINIMUM_CASH * 2)
					{
						m_Hud.ShowRewardsText(Stats.Jump, Mathf.FloorToInt(fCash));
					}
				}
				if (m_Stats)
				{
					m_Stats.AddStats(Stats.Jump, fCash);
				}
				if (m_CarFX != null && fCash >= Hud.MINIMUM_CASH)
				{
					m_CarFX.PlayOneShotSFX(CLIP.CASH);
				}
				
				GameContext gContext = GameSingleton.Instance.context;
				gContext.UpdateAirDistance(m_fAirDistance);
			}
		}
	}
	
	/// <summary>
	/// Reports a backtrack stretch to the game context only when it ends.
	/// </summary>
	private void MeasureBackTrackDuration()
	{
		if (isBackTrack)
		{
			if (m_bCountingBackTrackDuration)
			{
				m_fBackTrackDuration += Time.deltaTime;
			}
			else
			{
				m_bCountingBackTrackDuration = true;
				m_fBackTrackDuration = 0;
			}
		}
		else if (m_bCountingBackTrackDuration)
		{
			m_bCountingBackTrackDuration = false;
			GameContext gContext = GameSingleton.Instance.context;
			gContext.UpdateBackTrackDuration(m_fBackTrackDuration);
		}
	}
	
	/// <summary>
	/// 83.33 m/s, which is 300 km/h at the 3.6 factor used elsewhere; each stretch above it is
	/// reported when it ends.
	/// </summary>
	private void MeasureHighSpeedDuration()
	{
		const float fHighSpeedThreshold = 16.6666666667f * 5;
		
		if (speed > fHighSpeedThreshold)
		{
			if (m_bCountingHighSpeedDuration)
			{
				m_fHighSpeedDuration += Time.deltaTime;
			}
			else
			{
				m_bCountingHighSpeedDuration = true;
				m_fHighSpeedDuration = 0;
			}
		}
		else if (m_bCountingHighSpeedDuration)
		{
			m_bCountingHighSpeedDuration = false;
			GameContext gContext = GameSingleton.Instance.context;
			gContext.UpdateHighSpeedDuration(m_fHighSpeedDuration);
		}
	}
	
	/// <summary>
	/// For 10 physics steps, or until a cut scene starts, keeps only the velocity along the road
	/// tangent plus the original vertical part, removes all spin and faces the car along its
	/// velocity with the road normal as up. Velocity (10, 0, 30) on tangent (0, 0, 1) becomes (0,
	/// 0, 30).
	/// </summary>
	private IEnumerator AntiFlipperV2()
	{
		const int maxFixedFrame = 10;
		int fixedFrameCount = 0;
		while (fixedFrameCount < maxFixedFrame && !m_bUsedInCutScene)
		{
			PathPoint ppp = GameSingleton.Instance.dynamicRoad.PlayerPathPoint;
			Vector3 patchedVel = ppp.v3Tangent * Vector3.Dot(m_rigidbody.velocity, ppp.v3Tangent);
			patchedVel.y = m_rigidbody.velocity.y;
			m_rigidbody.velocity = patchedVel;
			m_rigidbody.angularVelocity = Vector3.zero;
			
			transform.LookAt(transform.position + m_rigidbody.velocity, ppp.v3Normal);
			
			++fixedFrameCount;
			yield return new WaitForFixedUpdate();
		}
	}
	
	/// <summary>
	/// Order matters: grounding is decided before the grounded corrections, roadForwardDot before
	/// Drift, and the history shift comes last, so that the collision callbacks after this step see
	/// this step's values in slot 0.
	/// </summary>
	void FixedUpdate()
	{
		if (bUsedInCutScene)
			return ;

		velocityMagnitude = m_rigidbody.velocity.magnitude;

		if (StickedAI != null)
		{
			// The suction pull is a constant force along the car's own forward axis.
			m_rigidbody.AddRelativeForce(new Vector3(0, 0, m_fSuctionForce));
		}

		PathPoint ppp = GameSingleton.Instance.dynamicRoad.PlayerPathPoint;
		
		float	fVelDotLeftRoad = Vector3.Dot(m_rigidbody.velocity, ppp.v3Left);
		float 	fLatVel = Mathf.Abs(fVelDotLeftRoad);
		float	fLatVelDelta = fLatVel - PrevLateralVel;

		// Starts the anti-flip correction when the car touched a wall on the last step and its
		// lateral road speed has jumped up by more than 5 m/s.
		if (PrevCollidingWallsCount > 0 &&
			Mathf.Abs(fLatVelDelta) > 5f &&
			fLatVel > PrevLateralVel)
		{
			StartCoroutine(AntiFlipperV2());
		}

		PrevLateralVel = fLatVel;
		PrevCollidingWallsCount = CollidingWallsCount;

		float t = 0f;

		t = Mathf.InverseLerp(50.0f, NormalMaxSpeed, velocityMagnitude * 3.6f);
		CarControl.brakeForceFactor = Mathf.Lerp(LowSpeedBrakeForce, HighSpeedBrakeForce, t);

		// With no forward throttle, the factor is 2 * (1 - 0.045 * v): 1.1 at 10 m/s, and negative
		// above about 22.2 m/s. With throttle, the Acceleration upgrade lowers the low-speed end
		// of the lerp.
		if (CarControl.ThrottleAxis <= 0)
		{
			CarControl.motorForceFactor = HighSpeedMotorForce * (1 - velocityMagnitude * 0.045f);
		}
		else
		{
			CarControl.motorForceFactor = Mathf.Lerp(LowSpeedMotorForce - m_Upgrades.UpgradesModifier.Acceleration, HighSpeedMotorForce, t);
		}
		
		m_rigidbody.angularDrag = defaultAngularDrag;

		float frontRollRatio = CarControl.AntiRollFront.getAntiRollRatio();
		float rearRollRatio = CarControl.AntiRollRear.getAntiRollRatio();

		float elFr = CarControl.AntiRollFront.getExtensionL();
		float erFr = CarControl.AntiRollFront.getExtensionR();
		float elRr = CarControl.AntiRollRear.getExtensionL();
		float erRr = CarControl.AntiRollRear.getExtensionR();
		
		// The suspension holds the car when a diagonal wheel pair (front-left with rear-right, or
		// front-right with rear-left) both have extension below 1; grounding also needs a nonzero
		// anti-roll ratio.
		isJumping = !((elFr < 1 && erRr < 1) || (erFr < 1 && elRr < 1));
		
		if ((frontRollRatio != 0 || rearRollRatio != 0) &&
			((elFr < 1 && erRr < 1) || (erFr < 1 && elRr < 1)))
		{
            if (isGrounded == false && JumpDuration > 0.3f)
            {
                // play landing sound if car was in air and has been for at least a bit
                m_CarFX.PlaySFX(CLIP.LANDING);
            }

			isGrounded = true;
		}
		else
		{
			// The first ungrounded step resets the timer, since isGrounded is still true from the
			// last step; later steps add to it.
			if (isGrounded)
			{
				JumpDuration = 0.0f;
			}
			else
			{
				JumpDuration += Time.deltaTime;
			}
			
			if (JumpDuration > 0.5f)
			{
				// Levelling torque scales with the signed angle in degrees: a roll of 20° gives
				// DeltaAngle -20, which turns the car back toward 0.
				m_rigidbody.AddTorque(Mathf.DeltaAngle(m_transform.rotation.eulerAngles.z, 0) * transform.forward * Time.deltaTime * m_rigidbody.mass);
				m_rigidbody.AddTorque(Mathf.DeltaAngle(m_transform.rotation.eulerAngles.x, 0) * transform.right * Time.deltaTime * m_rigidbody.mass);
				m_rigidbody.AddTorque(AirControlYaw * m_transform.up * CarControl.SteeringAxis * Time.deltaTime * m_rigidbody.mass);
				m_rigidbody.AddTorque(AirControlPitch * m_transform.right * CarControl.ThrottleAxis * Time.deltaTime * m_rigidbody.mass);
			}
			
			isGrounded = false;
		}
	
		
		if (isGrounded)
		{
			Vector3 relVel = m_rigidbody.transform.InverseTransformDirection(m_rigidbody.velocity);
			float fZVelAbs = Mathf.Abs(relVel.z);
			
			// Below 0.1 m/s forward, the car is pinned to its last position and its motion
			// cleared, so a parked car does not creep.
			if (fZVelAbs < 0.1f)
			{
				m_transform.position = m_v3PreviousPosition;
				m_rigidbody.velocity = Vector3.zero;
				m_rigidbody.angularVelocity = Vector3.zero;
			}
			else
			{
				const float slowDownSpeedBound = 2f;
				
				// When coasting under 2 m/s forward or 1 m/s backward, forward speed is scaled by
				// its own ratio, so 1 m/s becomes 0.5 m/s and it decays quickly toward the pin
				// threshold.
				if(Mathf.Abs(CarControl.ThrottleAxis) < 0.1f &&
					fZVelAbs < slowDownSpeedBound &&
					relVel.z > -slowDownSpeedBound/2)
				{
					float ratio = fZVelAbs / slowDownSpeedBound;
					relVel.z *= ratio;
				}
				
				if(fZVelAbs < 3)
					relVel.x = 0;
				
				m_rigidbody.velocity = m_rigidbody.transform.TransformDirection(relVel);
			}
			
			m_force.force = Vector3.zero;
		}
		
		CarControl.m_bReduceFlyDrag = !isGrounded;

		float averageExtensionSuspension = (elFr + erFr + elRr + erRr) / 4.0f;
		
		RaycastHit hitInfo;
		
		float downForce = 0;
		float rayDist = 1f;
				
		// Downward pull from a 1 m ray to the Road layer: an average extension of 0.5 with a hit
		// at 0.5 m gives 0.5 * 0.5 * 8 = 2, clamped to 1, so the down force equals the mass.
		if (Physics.Raycast(m_transform.position, -Vector3.up, out hitInfo, rayDist, 1 << LayerMask.NameToLayer("Road")))
		{
			downForce = Mathf.Clamp01(averageExtensionSuspension * (1-hitInfo.distance / rayDist) * 8);
		}
		
		m_force.force = new Vector3(0, - m_rigidbody.mass * downForce, 0);

		kinematicVelocity = (m_rigidbody.position - m_v3PreviousPosition) / Time.deltaTime;
		m_v3PreviousPosition = m_rigidbody.position;
		kinematicVelocitySqrMagnitude = kinematicVelocity.sqrMagnitude;

		roadForwardDot = Vector3.Dot(m_transform.forward, DynRoad.currentWorldRoadDirection);
		
		Drift();
		
		if (isGrounded)
		{
			// Grounded side force grows with handling, steering and speed; reverse throttle
			// removes handling * 4 * dt of the velocity per step, so 8% at handling 1 and dt 0.02.
			m_rigidbody.AddForce(m_Upgrades.UpgradesModifier.Handling * m_transform.right * CarControl.SteeringAxis * Time.deltaTime * 5 * velocityMagnitude * rigidbody.mass);
			if (CarControl.ThrottleAxis < 0)
			{
				m_rigidbody.AddForce(m_Upgrades.UpgradesModifier.Handling * 20 * Time.deltaTime * 0.2f * -m_rigidbody.velocity, ForceMode.VelocityChange);
			}
		}
		
		float speedLimit = MaxBoostSpeed + (m_Upgrades.UpgradesModifier.Turbo * TurboExtraSpeed);
		float boostForce = BoostForce + (m_Upgrades.UpgradesModifier.Turbo * TurboExtraForce);
		
		// Full boost until within 1 m/s of the speed limit, fading to none at the limit.
		if (isBoosting)
		{
			float limitFade = Mathf.Clamp01(speedLimit - speed);
			m_rigidbody.AddForce(limitFade * 20 * Time.deltaTime * m_transform.forward * boostForce, ForceMode.VelocityChange);
		}
		
		// Shifts the history from the oldest slot down, so each slot is copied before it is
		// overwritten.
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
	
	private void Drift()
	{
		if (!newDrift)
			m_CarSettings.esp = !m_bDriftInput;
		else
		{
			int deltaFake;
			if (m_bDriftInput &&
				CollidingWallsCount == 0 &&
				isGrounded &&
				velocityMagnitude > 0.1f)
				deltaFake = 1;
			else
				deltaFake = -4;
			
			// The ramp rises only while drifting with input, with no wall contact, grounded and
			// moving.
			FakeDriftAmount = Mathf.Clamp01(FakeDriftAmount + deltaFake * Time.deltaTime);
			
			float targetYAngle = FakeDriftAmount * CarControl.SteeringAxis * FakeDriftMaxYAngle;
			float targetZAngle = FakeDriftAmount * CarControl.SteeringAxis * FakeDriftMaxZAngle;
			
			// DeltaAngle maps the 0 to 360 local angles to -180 to 180, so the lerp heads toward
			// the signed target the short way.
			float visualYAngle = Mathf.DeltaAngle(0, VisualRoot.localEulerAngles.y);
			float visualZAngle = Mathf.DeltaAngle(0, VisualRoot.localEulerAngles.z);
			
			visualYAngle = Mathf.LerpAngle(visualYAngle, targetYAngle, FakeDriftDamping * Time.deltaTime);
			visualZAngle = Mathf.LerpAngle(visualZAngle, targetZAngle, FakeDriftDamping * Time.deltaTime);
			
			VisualRoot.localEulerAngles = new Vector3(0, visualYAngle, visualZAngle);
			
			// Near standstill, ESP stays on and the rest is skipped, including the goodWay and
			// drift-state updates, so no division by near-zero speed happens below.
			if (velocityMagnitude < 0.1f)
			{
				m_CarSettings.esp = true;
			}
			else
			{
				m_CarSettings.esp = !m_bDriftInput;
				
				#region Friction
				if (!isGrounded)
				{
					m_bFrictionRampStart = true;
					CarControl.frontSidewaysGrip = 0.019f;
					CarControl.rearSidewaysGrip = 0.02f;
					m_fFrictionRampDuration = 0.25f;
				}
				else if (m_bDriftInput)
				{
					m_bFrictionRampStart = true;
					m_fFrictionRampDuration = 0.125f;
					CarControl.frontSidewaysGrip = 0.65f;
					CarControl.rearSidewaysGrip = 0.6f;
					CarControl.steerMax = DriftSteerMax;
				}
				else
				{
					CarControl.steerMax = NormalSteerMax;
					if (m_bFrictionRampStart)
					{
						m_bFrictionRampStart = false;
						m_fFrontFrictionRampStart = CarControl.frontSidewaysGrip;
						m_fRearFrictionRampStart = CarControl.rearSidewaysGrip;
						m_fFrictionRampAccu = 0;
					}
					
					// The ramp snaps to its final grip on the step that would reach its end: with
					// 0.125 s and dt 0.02, fractions 0.16 to 0.96 are lerped and the next step
					// sets 0.7 and 0.9.
					if (m_fFrictionRampAccu < m_fFrictionRampDuration - Time.deltaTime)
					{
						m_fFrictionRampAccu += Time.deltaTime;
						float fSmoother = m_fFrictionRampAccu / m_fFrictionRampDuration;
						
						CarControl.frontSidewaysGrip = Mathf.Lerp(m_fFrontFrictionRampStart, 0.7f, fSmoother);
						CarControl.rearSidewaysGrip = Mathf.Lerp(m_fRearFrictionRampStart, 0.9f, fSmoother);
					}
					else
					{
						m_fFrictionRampAccu = m_fFrictionRampDuration;
						CarControl.frontSidewaysGrip = 0.7f;
						CarControl.rearSidewaysGrip = 0.9f;
					}
				}
				#endregion
				
				normalizedVelocity = m_rigidbody.velocity / velocityMagnitude;
				
				goodWay = 0f < roadForwardDot;
				
				float fRightDriftOrientationWeight = Vector3.Dot(normalizedVelocity, (m_rigidbody.transform.right));
				
				// The lateral share of the velocity is scaled to a drift angle: a share of 0.1
				// gives 90 * asin(0.1) ≈ 9.0, past the start threshold of 5.
				driftVelAngle = 90f * Mathf.Asin(fRightDriftOrientationWeight);
				
				// Drift starts at 5 and ends below 2, so small wobbles do not toggle it.
				if (!isDrifting)
				{
					if (isGrounded && speed > 0f && Mathf.Abs(driftVelAngle) >= 5)
					{
					  isDrifting = true;
					}
				}
				else
				{
					// Parsed as (grounded and not moving) or angle under 2.
					if (isGrounded && speed <= 0f || Mathf.Abs(driftVelAngle) < 2)
					{
						isDrifting = false;
					}
				}
		
				#region Air decelerating/accelerating
				float roadCurrentWorldDirDotVel = Vector3.Dot(DynRoad.currentWorldRoadDirection, m_rigidbody.velocity);
				
				if (isGrounded)
				{
					if (Mathf.Abs(CarControl.SteeringAxis) > 0.1f)
					{
						// A yaw impulse in the steering direction, growing with speed.
						m_rigidbody.AddRelativeTorque(0, Mathf.Sign(CarControl.SteeringAxis) * Time.deltaTime * velocityMagnitude * 0.03f, 0, ForceMode.Impulse);
					}
					if (isDrifting && m_bDriftInput)
					{
						// Pushes along the road by up to 1 of the speed lost since the drift
						// began: 40 before and 39.6 now gives 0.4, so a force of 400 * mass * dt.
						float fFakeIncreasing =  Mathf.Clamp01(velocityBeforeDrift - roadCurrentWorldDirDotVel);
						m_rigidbody.AddForce(fFakeIncreasing * 1000 * m_rigidbody.mass * Time.deltaTime * DynRoad.currentWorldRoadDirection, ForceMode.Force);
						
						Vector3 locAngVel = m_rigidbody.transform.InverseTransformDirection(m_rigidbody.angularVelocity);
						// While drifting with input, yaw rate and lateral speed lose 3% per step;
						// otherwise lateral speed loses 10% and the pre-drift speed is recorded.
						locAngVel.y *= 0.97f;
						m_rigidbody.angularVelocity = m_rigidbody.transform.TransformDirection(locAngVel);
						
						Vector3 locVel = m_rigidbody.transform.InverseTransformDirection(m_rigidbody.velocity);
						locVel.x *= 0.97f;
						m_rigidbody.velocity = m_rigidbody.transform.TransformDirection(locVel);
					}
					else
					{
						Vector3 locVel = m_rigidbody.transform.InverseTransformDirection(m_rigidbody.velocity);
						locVel.x *= 0.9f;
						m_rigidbody.velocity = m_rigidbody.transform.TransformDirection(locVel);
						
						velocityBeforeDrift = roadCurrentWorldDirDotVel; 
					}
				}	
				#endregion
			}
		}
	}

	/// <summary>
	/// The integer Range excludes its upper bound, so the result is 0, 1 or 2.
	/// </summary>
	private void YeahRandom(lwCar_FX playerSound)
	{
		int	random = UnityEngine.Random.Range(0, 3);
		if (random == 0)
		{
			playerSound.PlayOneShotSFX(CLIP.YEAH1);
		}
		else if (random == 1)
		{
			playerSound.PlayOneShotSFX(CLIP.YEAH2);
		}
		else
		{
			playerSound.PlayOneShotSFX(CLIP.YEAH3);
		}
	}

	/// <summary>
	/// Unknown phases fall through to the None case. In CountDown, the engine sound follows the
	/// throttle input while the car gets zero throttle, and steering is left untouched.
	/// </summary>
	private void StandardControl()
	{
		switch (GameSingleton.Instance.gameState.phase)
		{
		default:
		case GameState.Phase.None :
		case GameState.Phase.Initialization :
			CarControl.SteeringAxis = 0f;
			CarControl.ThrottleAxis = 0f;
			m_CarFX.m_ThrottleAxis = Mathf.Clamp(Input.GetAxis("Throttle"), -1.0f, 1.0f);
			m_bBoostInput = false;
			m_bDriftInput = false;
			break;
		case GameState.Phase.CountDown :
			CarControl.ThrottleAxis = 0.0f;
			m_CarFX.m_ThrottleAxis = Mathf.Clamp(Input.GetAxis("Throttle"), -1.0f, 1.0f);
			break;
		case GameState.Phase.Racing :
			float axisJoy = Mathf.Clamp(Input.GetAxis("SteeringJoy"), -1, 1);
			float axisKey = Mathf.Clamp(Input.GetAxis("Steering"), -1, 1);
			
			if (Mathf.Abs(axisJoy) > Mathf.Abs(axisKey))
			{
				// Joystick steering uses the fourth power with its sign kept, so 0.5 becomes
				// 0.0625; keyboard steering stays linear.
				CarControl.SteeringAxis = axisJoy * axisJoy * axisJoy * axisJoy * Mathf.Sign(axisJoy);
			}
			else
			{
				CarControl.SteeringAxis = axisKey;
			}
			if (!m_bAutomaticMove)
				CarControl.ThrottleAxis = Mathf.Clamp(Input.GetAxis("Throttle"), -1.0f, 1.0f);
			else
				CarControl.ThrottleAxis = 1;
			m_CarFX.m_ThrottleAxis = CarControl.ThrottleAxis;
			m_bBoostInput = Input.GetAxis("Boost") > 0.0f;
			m_bDriftInput = Input.GetAxis("Drift") > 0.0f;
			m_rigidbody.drag = 0; // restore drag
			break;
		case GameState.Phase.EndOfRace :
			CarControl.SteeringAxis = 0f;
			CarControl.ThrottleAxis = 0f;
			m_CarFX.m_ThrottleAxis = 0.0f;
			m_bBoostInput = false;
			m_bDriftInput = false;
			if (isGrounded)
			{
				m_rigidbody.drag = 1.0f;
			}
			break;
		}
	}
	
	/// <summary>
	/// Outside Racing, all input is zeroed. Otherwise, landscape orientation sets the steering
	/// sign, and throttle eases toward -1 when braking or 1 otherwise at rate 5 per second; boost
	/// and drift come from the HUD buttons.
	/// </summary>
	private void MobileControl()
	{
		#region checkControlable
		GameState gstate = GameSingleton.Instance.gameState;
		
		if (!gstate || gstate.phase != GameState.Phase.Racing)
		{
			CarControl.SteeringAxis = 0;
			CarControl.ThrottleAxis = 0;
			m_bBoostInput = false;
			m_bDriftInput = false;
			return;
		}
		#endregion
		
		int fingerPosDir = 1;
		
		switch (Screen.orientation)
		{
		case ScreenOrientation.LandscapeLeft:
			fingerPosDir = 1;
			break;
		case ScreenOrientation.LandscapeRight:
			fingerPosDir = -1;
			break;
		}
		
		float	fNewSteering = 0;

		if (m_Hud != null)
		{
			CarControl.SteeringAxis = Mathf.Clamp(-fingerPosDir * fNewSteering * (m_Hud.Drifting ? 5 : 1), -1, 1);

			if (m_Hud.Braking)
				CarControl.ThrottleAxis = Mathf.Lerp(CarControl.ThrottleAxis, -1, 5 * Time.deltaTime);
			else
				CarControl.ThrottleAxis = Mathf.Lerp(CarControl.ThrottleAxis, 1, 5 * Time.deltaTime);
			
			m_bBoostInput = m_Hud.Boosting;
			m_bDriftInput = m_Hud.Drifting;
		}
	}
	
	/// <summary>
	/// Counts every dodge-layer collider for respawn protection, even during a cut scene. Outside
	/// one, a collider ahead of the car becomes the dodge candidate and its traffic car honks.
	/// </summary>
	public void DodgeTriggerEnter(Collider other)
	{
		if ((1 << other.gameObject.layer & m_nDodgeLayer) > 0)
		{
			m_nColliderCountInTrigger++;
			if (!bUsedInCutScene)
			{
				Vector3 dir = other.transform.position - m_transform.position;
				float dot = Vector3.Dot(dir, m_transform.forward);
				if (dot > 0f)
				{
					m_DodgingCollider = other;
				}
				
				TrafficVisual visual = other.GetComponent<TrafficVisual>();
				if (visual != null)
				{
					UnitySteer.Helpers.IVehicle car = visual.vehicle;
					if (car != null)
					{
						TrafficSFX trafSFX = car.gameObject.GetComponent<TrafficSFX>();
						if (trafSFX != null)
						trafSFX.PlayKlaxon();
					}
				}
			}
		}
	}
	
	/// <summary>
	/// A dodge pays only when the candidate leaves the trigger while behind the car.
	/// </summary>
	public void DodgeTriggerExit(Collider other)
	{
		if ((1 << other.gameObject.layer & m_nDodgeLayer) > 0)
		{
			m_nColliderCountInTrigger--;
			
			if (m_nColliderCountInTrigger < 0)
				m_nColliderCountInTrigger = 0;
		}
		
		if (m_DodgingCollider == other)
		{
			m_DodgingCollider = null;
			
			Vector3 dir = other.transform.position - m_transform.position;
			float dot = Vector3.Dot(dir, m_transform.forward);
			
			if (dot < 0f)
			{
				// A last dodge time of 0 means no earlier dodge; otherwise, dodges within 3 s
				// chain, so a third quick dodge shows 3 times dodgeCash while stats get the base
				// dodgeCash.
				if (m_fLastDodgeTime != 0 && Time.time - m_fLastDodgeTime <= 3.0f)
				{
					m_nDodgeMultiplicator++;
				}
				else
				{
					m_nDodgeMultiplicator = 1;
				}
				
				m_fLastDodgeTime = Time.time;

				float fCash = m_nDodgeMultiplicator * m_gConfig.dodgeCash;

				if (m_Hud != null)
				{
					m_Hud.ShowFinalRewardMessage(Stats.Dodge, Mathf.FloorToInt(fCash), (m_nDodgeMultiplicator - 1) * 20);
				}
				if (m_Stats != null)
				{
					m_Stats.AddStats(Stats.Dodge, m_gConfig.dodgeCash);
				}
				if (m_CarFX != null)
				{
					m_CarFX.PlayOneShotSFX(CLIP.CASH);
				}
				GameContext gContext = GameSingleton.Instance.context;
				gContext.UpdateIncDodgeCount();
				
				// Each dodge also adds to the boost bar, clamped at full.
				BoostReserve = Mathf.Clamp01(BoostReserve + m_gConfig.boostGainPerDodge);
			}
		}
	}

	/// <summary>
	/// Boost pressed on a full bar marks a full-bar boost; release clears it.
	/// </summary>
	private void Boost()
	{
		if(!m_bPrevBoostInput && m_bBoostInput)
		{
			if(BoostReserve == 1)
			{
				m_bBoostingOnFullBar = true;
			}
			else
			{
				m_bBoostingOnFullBar = false;
			}
		}
		else if(m_bPrevBoostInput && !m_bBoostInput)
		{
			m_bBoostingOnFullBar = false;
		}
		
		// Per-second gains from drift, air, backtrack, suction and each smoked AI are summed and
		// applied while the bar is not exactly full.
		if(IsBoostNotFull())
		{
			m_boostGain = 0;
			
			if(isDrifting)
			{
				m_boostGain += m_gConfig.boostGainPerDriftSecond;
			}
		
			if(!isGrounded)
			{
				m_boostGain += m_gConfig.boostGainPerJumpSecond;
			}
		
			if(isBackTrack)
			{
				m_boostGain += m_gConfig.boostGainPerBacktrackSecond;
			}

			if(StickedAI != null)
			{
				m_boostGain += m_gConfig.boostGainPerStickSecond;
			}
		
			m_boostGain += m_nSmokedAiCount * m_gConfig.boostGainPerSmokeSecond;

			if(m_boostGain > 0)
			{
				BoostReserve = Mathf.Clamp01(BoostReserve + m_boostGain * Time.deltaTime);
			}
		}
		
		isBoosting = false;
		// Boosting needs the button, ground contact and no lockout. When the bar is above 0 it is
		// consumed; once it drops to 0 or below, it refills, or the lockout and empty sound start.
		// For example, consumption 0.5 per second from 0.01 with dt 0.033 leaves -0.0065, so the
		// next frame refills.
		if (m_bBoostInput && isGrounded && lastBoostOutTime + boostOutDuration < Time.time)
		{
			if(BoostReserve > 0)
			{
				isBoosting = true;
				float fBoostUsed = m_gConfig.boostConsumption * Time.deltaTime;
				BoostReserve -= fBoostUsed;
				m_fUsedBoostDuringRace += fBoostUsed;
				
				GameContext gContext = GameSingleton.Instance.context;
				gContext.UpdateUsedBoost(fBoostUsed, m_fUsedBoostDuringRace);
			}
			else if(m_bBoostingOnFullBar && m_boostGain > 0 || ExtraBoostCount > 0)
			{
				BoostReserve = 1;
				// The refill is free only on a full-bar boost with active gain; otherwise the
				// else-if guarantees an extra boost to spend.
				if(!m_bBoostingOnFullBar || m_boostGain <= 0f)
				{
					ExtraBoostCount--;
					m_bBoostingOnFullBar = true;
				}
			}
			else
			{
				isBoosting = false;
				lastBoostOutTime = Time.time;
				if (m_CarFX != null)
				{
					m_CarFX.PlayOneShotSFX(CLIP.EMPTY_BOOST);
				}
			}
		}
		else
		{
			// Releasing the button, leaving the ground or hitting the lockout ends the full-bar
			// state.
			m_bBoostingOnFullBar = false;
		}
		
		m_bPrevBoostInput = m_bBoostInput;
	}
	
	/// <summary>
	/// Extra boosts act as stacked bars: a bar that fills while still rising banks one and restarts
	/// at 0.01, and a bar that goes below 0 while falling spends one and restarts at 0.99. Gains
	/// come only from drift, air and backtrack, and the refill here never decrements extras.
	/// </summary>
	private void BoostMulti()
	{
		if(!m_bPrevBoostInput && m_bBoostInput)
		{
			if(BoostReserve == 1)
			{
				m_bBoostingOnFullBar = true;
			}
			else
			{
				m_bBoostingOnFullBar = false;
			}
		}
		else if(m_bPrevBoostInput && !m_bBoostInput)
		{
			m_bBoostingOnFullBar = false;
		}
		
		if(!IsBoostNotFull() && ExtraBoostCount < MaxExtraBoostCount && m_fCurrentBoostValue > m_fPrevBoostValue)
		{
			ExtraBoostCount++;
			BoostReserve = 0.01f;
		}
		else if(BoostReserve < 0 && m_fCurrentBoostValue < m_fPrevBoostValue && ExtraBoostCount > 0)
		{
			ExtraBoostCount--;
			BoostReserve = 0.99f;
		}
		
		m_fPrevBoostValue = m_fCurrentBoostValue;
		
		m_boostGain = 0;
		
		if(isDrifting)
		{
			m_boostGain += m_gConfig.boostGainPerDriftSecond;
		}
	
		if(!isGrounded)
		{
			m_boostGain += m_gConfig.boostGainPerJumpSecond;
		}
	
		if(isBackTrack)
		{
			m_boostGain += m_gConfig.boostGainPerBacktrackSecond;
		}

		if(m_boostGain > 0)
		{
			BoostReserve = Mathf.Clamp01(BoostReserve + m_boostGain * Time.deltaTime);
		}
		
		isBoosting = false;
		if (m_bBoostInput && isGrounded && lastBoostOutTime + boostOutDuration < Time.time)
		{
			if(BoostReserve > 0)
			{
				isBoosting = true;
				float fBoostUsed = m_gConfig.boostConsumption * Time.deltaTime;
				BoostReserve -= fBoostUsed;
				m_fUsedBoostDuringRace += fBoostUsed;
				
				GameContext gContext = GameSingleton.Instance.context;
				gContext.UpdateUsedBoost(fBoostUsed, m_fUsedBoostDuringRace);
			}
			else if(m_bBoostingOnFullBar && m_boostGain > 0 || ExtraBoostCount > 0)
			{
				BoostReserve = 1;
			}
			else
			{
				isBoosting = false;
				lastBoostOutTime = Time.time;
				if (m_CarFX != null)
				{
					m_CarFX.PlayOneShotSFX(CLIP.EMPTY_BOOST);
				}
			}
		}
		else
		{
			m_bBoostingOnFullBar = false;
		}
		
		m_fCurrentBoostValue = BoostReserve;
		m_bPrevBoostInput = m_bBoostInput;
	}
	
	/// <summary>
	/// True while any of drift, air, backtrack or suction is charging the bar.
	/// </summary>
	public bool IsLoadingBoost()
	{
		if(isDrifting || !isGrounded || isBackTrack || StickedAI != null)
		{
			return true;
		}
			
		return false;
	}
	
	/// <summary>
	/// Exact comparison; Clamp01 yields exactly 1 when gains overshoot, so a filled bar compares
	/// equal.
	/// </summary>
	public bool IsBoostNotFull()
	{
		if(BoostReserve != 1)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Overlapping smokes are paid once, when the last one ends: AIs smoked for 2 s and 3 s at 10
	/// per second pay 50. The HUD value receives only the last duration.
	/// </summary>
	public void AISmokedFinished(float fSmokedDuraton)
	{
		m_nSmokedAiCount--;
		m_fSmokedAiDurationAccum += fSmokedDuraton;
		
		if (m_nSmokedAiCount == 0)
		{
			float fCash = m_fSmokedAiDurationAccum * m_gConfig.smokeCashPerSecond;
			
			if (m_Hud != null)
			{
				m_Hud.ShowFinalRewardMessage(Stats.Smoke, Mathf.FloorToInt(fCash), fSmokedDuraton);
			}
			if (m_Stats != null)
			{
				m_Stats.AddStats(Stats.Smoke, fCash);
			}
			if (m_CarFX != null && fCash >= Hud.MINIMUM_CASH)
			{
				m_CarFX.PlayOneShotSFX(CLIP.CASH);
			}
			GameContext gContext = GameSingleton.Instance.context;
			gContext.UpdateIncSmokeCount();
			m_fSmokedAiDurationAccum = 0;
		}
	}
	
	public void AISmokedStarted()
	{
		m_nSmokedAiCount++;
	}
	
	/// <summary>
	/// When enabled, a 0.5 radius sphere cast from 0.3 above the car runs along the velocity for up
	/// to 15 m on the AI layer. The first AI hit is latched, the same AI accumulates time, and
	/// losing or switching targets detaches it.
	/// </summary>
	private void HandleAISuction()
	{
		bool bDetachSuctionFromAI = false;
		if (m_bNeedStickRaycast)
		{
			Vector3 v3StartCaps = m_transform.position + m_transform.up*0.3f;

			RaycastHit hitInfo;
			if (Physics.SphereCast (v3StartCaps, m_fSuctionCapsRadius, normalizedVelocity, out hitInfo, m_fSuctionCapsLength, 1 << LayerMask.NameToLayer("AI")))
			{
				if (StickedAI == null)
				{
					StickedAI = hitInfo.collider;
					// The hit collider's parent must carry an AIVisual, which is used for the
					// trails.
					StickedAIVis = hitInfo.collider.transform.parent.gameObject.GetComponent<AIVisual>();
					m_fStickDuration = 0;
					m_fNextShowSuctionTime = MIN_TIME_TO_SHOW_MESSAGE_SUCTION;
				}
				else if (StickedAI == hitInfo.collider)
				{
					// Fires once, on the step that crosses the activation time.
					if (m_fStickDuration <= m_fSuctionActivationTime && m_fStickDuration + Time.deltaTime > m_fSuctionActivationTime)
					{
						StickedAIVis.ToggleSuctionTrails(true);
						isInSuction = true;
					}
					
					m_fStickDuration += Time.deltaTime;
					if (m_fStickDuration > m_fSuctionActivationTime && m_Hud != null && !m_bUsedInCutScene)
					{
						float fCurrSuctionDuration = m_fStickDuration - m_fSuctionActivationTime;
						if (fCurrSuctionDuration >= m_fNextShowSuctionTime)
						{
							float fCash = fCurrSuctionDuration * m_gConfig.stickCashPerSecond;
							m_Hud.ShowRewardMessage(Stats.Stick, Mathf.FloorToInt(fCash), fCurrSuctionDuration * 80);	
							m_fNextShowSuctionTime += MIN_TIME_TO_SHOW_MESSAGE_SUCTION;
						}
					}
				}
				else
				{
					bDetachSuctionFromAI = true;
				}
			}
			else
			{
				bDetachSuctionFromAI = true;
			}
		}
		else
		{
			bDetachSuctionFromAI = true;
		}

		if (bDetachSuctionFromAI && StickedAI != null)
		{
			isInSuction = false;
			
			// Only time past the activation delay pays: 2 s held with 0.5 s activation pays 1.5 s
			// times stickCashPerSecond.
			m_fStickDuration -= m_fSuctionActivationTime;
			
			if (m_fStickDuration > 0)
			{
				float fCash = m_fStickDuration * m_gConfig.stickCashPerSecond;
				if (m_Hud != null)
				{
					m_Hud.ShowFinalRewardMessage(Stats.Stick, Mathf.FloorToInt(fCash), m_fStickDuration * 80);	
				}
				if (m_Stats != null)
				{
					m_Stats.AddStats(Stats.Stick, fCash);
				}
				if (m_CarFX != null && fCash >= Hud.MINIMUM_CASH)
				{
					m_CarFX.PlayOneShotSFX(CLIP.CASH);
				}
			}
			
			StickedAIVis.ToggleSuctionTrails(false);
			StickedAIVis = null;
			StickedAI = null;
			m_fStickDuration = 0;
		}
	}
}
