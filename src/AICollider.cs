/*
 * Handles physics hits for an AI car. It sorts each hit object by layer mask and either passes the
 * hit to steering as a bump or starts the Crash coroutine. Crash freezes the car, spawns an
 * explosion, waits, optionally moves the car forward and then restores it. Whether police and
 * traffic hits count as crashes depends on relative speed and where the contact lies. FixedUpdate
 * keeps a three-step history of velocity, angular velocity, position and rotation, exposed through
 * the properties.
 */
using System;
using UnityEngine;
using UnitySteer;
using UnitySteer.Behaviors;

[AddComponentMenu("Crazy Cars/AI/Collider")]
[RequireComponent(typeof(Rigidbody))]
public class AICollider : MonoBehaviour, ICutSceneable
{
	/// <summary>
	/// Serves both as a local x half-width for contact tests and as the limit on the forward dot
	/// product for alignment.
	/// </summary>
	const float MaxAbsX = .8f;
	#region public members
	public SteeringAI steering;
	#endregion

	#region private members
	private Rigidbody m_rigidbody;
	private Transform m_transform;
	#endregion

	#region public properties
	public bool bUsedInCutScene { get; set; }
	/// <summary>
	/// Index 0 holds the latest physics step, and 1 and 2 hold older steps.
	/// </summary>
	public Vector3[] v3PrevFrameVelocity { get; private set; }
	public Vector3[] v3PrevFrameAngularV { get; private set; }
	public Vector3[] v3PrevFramePosition { get; private set; }
	public Quaternion[] qPrevFrameRotation { get; private set; }
	#endregion

	#region unity methods

	void Awake()
	{
		m_rigidbody = rigidbody;
		m_transform = transform;
		bUsedInCutScene = false;

		v3PrevFrameVelocity = new Vector3[3];
		v3PrevFrameAngularV = new Vector3[3];
		v3PrevFramePosition = new Vector3[3];
		qPrevFrameRotation = new Quaternion[3];
	}

	void OnDestroy()
	{
		steering = null;
		m_rigidbody = null;
		m_transform = null;
	}

	void FixedUpdate()
	{
		// The oldest slot is shifted first so no value is overwritten before it has been copied.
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

	void OnCollisionEnter(Collision collision)
	{
		GameConfig gameConfig = GameSingleton.Instance.config;
		GameObject hitObject = collision.gameObject;

		// A layer bit is tested against the mask; for layer 9, 1 << 9 is 512.
		if (((1 << hitObject.layer) & gameConfig.playerLayerMask) > 0)
		{
			steering.CollisionWithOtherVehicle(collision);
		}
		else if (((1 << hitObject.layer) & gameConfig.trafficLayerMask) > 0)
		{
			// The traffic and police checks both run on the same object, and each hit that is not
			// a crash becomes a bump.
			TrafficCollider trafficCollider = hitObject.GetComponent<TrafficCollider>();
			if (trafficCollider)
			{
				if (!CollisionWithTraffic(collision, trafficCollider, gameConfig))
				{
					steering.CollisionWithOtherVehicle(collision);
				}
			}
			PoliceBlockCollider policeBlock = hitObject.GetComponent<PoliceBlockCollider>();
			if (policeBlock)
			{
				if (!CollisionWithPolice(collision, policeBlock, gameConfig))
				{
					steering.CollisionWithOtherVehicle(collision);
				}
			}
		}
		else if (((1 << hitObject.layer) & gameConfig.wallsLayerMask) > 0)
		{
			RoadObstacle roadObstacle = hitObject.GetComponent<RoadObstacle>();
			if (roadObstacle)
			{
				// CollisionWithObstacle always returns true, so an obstacle hit always crashes the
				// car.
				if (!CollisionWithObstacle(collision, roadObstacle, gameConfig))
				{
				}
				return;
			}
		}
	}

	/// <summary>
	/// Only player contact keeps being reported while the cars stay touching.
	/// </summary>
	void OnCollisionStay(Collision collision)
	{
		GameConfig gameConfig = GameSingleton.Instance.config;
		if (((1 << collision.gameObject.layer) & gameConfig.playerLayerMask) > 0)
		{
			steering.CollisionWithOtherVehicle(collision);
		}
	}

	bool CollisionWithObstacle(Collision collision, RoadObstacle roadObstacle, GameConfig config)
	{
		// The first contact point is used as the explosion position.
		StartCoroutine(Crash(null, collision.contacts[0].point, config));
		return true;
	}

	bool CollisionWithPolice(Collision collision, PoliceBlockCollider policeBlock, GameConfig config)
	{
		// A squared speed above 1000 means a relative speed above about 31.6.
		if (collision.relativeVelocity.sqrMagnitude > 1000 * 1)
		{
			Vector3 v3ContactPos = Vector3.zero;
			Vector3 v3ImpactNormal = Vector3.zero;
			// The contact points are averaged, and each normal is flipped so that it points toward
			// this car's center.
			foreach (ContactPoint cp in collision.contacts)
			{
				v3ContactPos += cp.point;
				if (Vector3.Dot(m_transform.position - cp.point, cp.normal) > 0)
				{
					v3ImpactNormal += cp.normal;
				}
				else
				{
					v3ImpactNormal -= cp.normal;
				}
			}
			v3ContactPos /= collision.contacts.Length;
			v3ImpactNormal /= collision.contacts.Length;

			// Crash If from behind or front
			float fForwardDot = Vector3.Dot(policeBlock.transform.forward, transform.forward);
			float fForwardAbs = Mathf.Abs(fForwardDot);

			Vector3 v3ContactLocal = policeBlock.transform.InverseTransformPoint(v3ContactPos);
			Vector3 v3ContactMyLocal = m_transform.InverseTransformPoint(v3ContactPos);

			// Contacts beyond ±0.75 along the police block's local z count as front or back hits.
			bool bFromFront = v3ContactLocal.z > 0.75f;
			bool bFromBack = v3ContactLocal.z < -0.75f;

			bool bTouchingMyBack = Mathf.Abs(v3ContactMyLocal.x) < MaxAbsX;

			bool bTrafficAligned = fForwardAbs < MaxAbsX;
			bool bTrafficAlignedStrict = fForwardAbs < 0.6f;

			// A crash happens on a hit near the center line of this car, a front hit, a side hit
			// when the headings differ, or a back hit with stricter misalignment.
			if (bTouchingMyBack
				// Touching AI's back
				|| (bFromFront || (!bFromBack && bTrafficAligned) || (bFromBack && bTrafficAlignedStrict)))
			{
				StartCoroutine(Crash(policeBlock, v3ContactPos, config));
				return true;
			}
		}
		// Else no crash
		return false;
	}

	bool CollisionWithTraffic(Collision collision, TrafficCollider trafficCollider, GameConfig config)
	{
		GameObject hitObject = collision.gameObject;
		Vector3 v3ContactPos = Vector3.zero;
		Vector3 v3ImpactNormal = Vector3.zero;
		foreach (ContactPoint cp in collision.contacts)
		{
			v3ContactPos += cp.point;
			if (Vector3.Dot(m_transform.position - cp.point, cp.normal) > 0)
			{
				v3ImpactNormal += cp.normal;
			}
			else
			{
				v3ImpactNormal -= cp.normal;
			}
		}
		v3ContactPos /= collision.contacts.Length;
		v3ImpactNormal /= collision.contacts.Length;

		// A squared speed above 2000 means a relative speed above about 44.7.
		if (collision.relativeVelocity.sqrMagnitude > 2000)
		{
			// Crash If from behind or front
			Boolean bTrafficFacingOpposite = Vector3.Dot(m_transform.forward, hitObject.transform.forward) < 0;

			Vector3 v3ContactHitLocal = hitObject.transform.InverseTransformPoint(v3ContactPos);
			Boolean bContactOnMyLeft = v3ContactHitLocal.x < 0;

			Vector3 v3ContactMyLocal = m_transform.InverseTransformPoint(v3ContactPos);
			Boolean bContactOnHisLeft = v3ContactMyLocal.x < 0;

			// A crash happens on a contact near either car's center line, or when the contact
			// sides match the relative heading of the two cars.
			if (Mathf.Abs(v3ContactMyLocal.x) < MaxAbsX
				// Touching AI's back
				|| Mathf.Abs(v3ContactHitLocal.x) < trafficCollider.m_fColliderWidth * MaxAbsX
				// Contact on wheel
				|| (bTrafficFacingOpposite && bContactOnMyLeft != bContactOnHisLeft)
				|| (!bTrafficFacingOpposite && bContactOnMyLeft == bContactOnHisLeft))
			{
				// The traffic car crashes as well, and this car is not moved forward afterwards.
				trafficCollider.Crash();
				StartCoroutine(Crash(trafficCollider, v3ContactPos, config, false));
				return true;
			}
		}
		// Else no crash
		return false;
	}

	// It happened around contactPosition
	System.Collections.IEnumerator Crash(ICutSceneable other, Vector3 contactPosition, GameConfig config, bool respawn = true)
	{
		// Make it kinematic, temporarily
		Transform steeringTransform = steering.transform;
		// Steering is stopped and the body made kinematic so physics cannot push the car during
		// the crash.
		steering.CanMove = false;
		steering.Speed = 0;
		m_rigidbody.isKinematic = true;
		int prevLayer = gameObject.layer;
		// The original layer is saved so it can be restored at the end.
		gameObject.layer = LayerMask.NameToLayer("CollidingTraffic");

		// Instantiate explosion
		Instantiate(AssetHolder.get().ExplosionPrefab, contactPosition, Quaternion.identity);

		// Wait for the crash duration
		yield return new WaitForSeconds(config.AICrashDuration);

		// Free other
		if (other != null)
		{
			// Clears the other object's cutscene flag once the crash is over.
			other.bUsedInCutScene = false;
		}

		// Replace the AI wherever it has to be according to current speed
		if(respawn)
		{
			// Moves the car one path index forward and truncates x toward zero; 1.7 becomes 1 and
			// -0.4 becomes 0.
			Vector3 v3TrafficPosition = steering.Position;
			v3TrafficPosition.z += 1.0f;
			v3TrafficPosition.x = (int)v3TrafficPosition.x;
			steering.Position = v3TrafficPosition;
			// Waits one physics step so the steering transform can update before it is copied onto
			// this body.
			yield return new WaitForFixedUpdate();
			m_transform.position = steeringTransform.position;
			m_transform.rotation = steeringTransform.rotation;
		}

		// Make it move again
		steering.CanMove = true;
		m_rigidbody.isKinematic = false;
		gameObject.layer = prevLayer;
	}
	#endregion

}
