/*
 * Attaches an instance's visual object to this traffic vehicle through a joint and drives the
 * visual's lights and wheels. SetVisible puts the visual on the vehicle's pose, anchors the joint
 * at the front wheels, reconnects it and stores the visual's TrafficVisual components. Update then
 * turns those wheels each frame from the vehicle speed and the spacing of the path points.
 */
using UnityEngine;
using UnitySteer;

[AddComponentMenu ("Crazy Cars/Traffic/Simple Vehicle")]
public class SimpleTrafficVehicle : TrafficVehicleBase
{
	private TrafficVisual[] m_visuals;

	public override void SetVisible (bool bIsVisible)
	{
		// Visibility is cleared first and set again only after a full attach, so every early
		// branch leaves the vehicle hidden with no visuals stored.
		m_bIsVisible = false;
		if(instance != null && bIsVisible)
		{
			GameObject visualElt = instance.visual;
			if(visualElt != null)
			{
				UpdateWorldVehicle();

				Joint visualJoint = visualElt.GetComponent<Joint>();
				visualJoint.connectedBody = null;
				visualElt.SetActiveRecursively(gameObject.active);
				Transform trafficTransform = m_transform;
				Transform visualTransform = visualElt.transform;
				visualTransform.position = trafficTransform.position;
				visualTransform.rotation = trafficTransform.rotation;


				m_visuals = visualElt.GetComponents<TrafficVisual>();

				// Inside a tunnel, a lane index of zero or more turns on only the tail lights and
				// a negative index only the headlights; outside a tunnel both stay off.
				bool bDir = instance.fLaneIndex >= 0;

				foreach(var visual in m_visuals)
				{
					visual.vehicle = this;
					visual.SetHeadLights(bIsVisible && instance.bubble.bIsTunnel && !bDir);
					visual.SetTailLights(bIsVisible && instance.bubble.bIsTunnel && bDir);
				}

				float fFrontAxlePos = 0.0f;

				// Since position offset can vary from a vehicle to another, we need to update things
				Transform wheelsTransform = m_visuals[0].frontWheels[0];
				if(wheelsTransform != null)
				{
					Vector3 v3Anchor = Vector3.zero;
					v3Anchor.x = 0;
					v3Anchor.y = wheelsTransform.localPosition.y;
					v3Anchor.z = fFrontAxlePos = wheelsTransform.localPosition.z;
					visualJoint.anchor = v3Anchor;
				}
				
				// Moves the visual back by the front axle offset so that its front axle lies on
				// the vehicle position: a wheel at local z 1.5 moves it 1.5 units against its
				// forward, and with no wheel transform it does not move.
				visualTransform.position -= fFrontAxlePos * visualTransform.forward;
				
				visualJoint.connectedBody = rigidbody;
				
				m_bIsVisible = bIsVisible;
			}
			else
			{
				m_visuals = null;
			}
		}
		else
		{
			m_visuals = null;
		}
	}

	protected override void OnDestroy()
	{
		base.OnDestroy ();
		m_visuals = null;
	}

	void OnDrawGizmos()
	{
		if(instance != null && instance.visual != null)
		{
			Joint joint = instance.visual.GetComponent<Joint>();
			if(joint)
			{
				Vector3 v3TmpPos = joint.anchor;
				
				Gizmos.color = Color.yellow;
				Gizmos.DrawLine(instance.visual.transform.TransformPoint(v3TmpPos), transform.position);
			}
		}
	}

	void Update()
	{
		if(instance != null && m_visuals != null && m_visuals.Length > 0)
		{
			Vector3 v3Forward = m_transform.forward;
			Vector3 v3VisualForward = m_visuals[0].transform.forward;
			// Yaw difference in degrees between visual and vehicle, used as the wheel steering
			// angle.
			float fAngle = Mathf.Rad2Deg * (Mathf.Atan2(v3VisualForward.z, v3VisualForward.x) - Mathf.Atan2(v3Forward.z, v3Forward.x));
			if(m_prevPoint != null && m_nextPoint != null)
			{
				// Scales the vehicle speed by the distance between the previous and next path
				// points: speed 2 over points 5 apart gives 10.
				float fWheelRotSpeed = speed * (m_nextPoint.v3Position - m_prevPoint.v3Position).magnitude;
				foreach(var visual in m_visuals)
					visual.UpdateWheelsRotation(fWheelRotSpeed, fAngle);
			}
		}
	}
}
