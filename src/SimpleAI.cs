/*
 * An AI vehicle that tracks a global path index in two modes. Inside traffic it runs the base
 * traffic update and derives the index from its bubble; outside traffic it moves the index forward
 * by speed times time. FixedUpdate detects the change between modes and registers with the traffic
 * manager on entry, and Update turns the visual's wheels while the car is inside traffic.
 */
using System;
using UnityEngine;

[AddComponentMenu("Crazy Cars/AI/Simple")]
public class SimpleAI : TrafficVehicleBase, IAI
{
	#region public members
	public AIVisual visual;
	#endregion
	#region private members
	private bool m_isInsideTraffic;
    #endregion
    #region public properties
    public float GlobalPathIndex { get; private set; }

	public TrafficInstance Instance
	{
		get { return instance; }
		set { instance = value; }
	}

    /// <summary>
    /// The bubble is replaced only when it differs, and a null instance is ignored.
    /// </summary>
    public void SetTrafficBubble(TrafficBubble bubble)
    {
        TrafficInstance instance = this.Instance;
        if (instance != null
            && instance.bubble != bubble)
        {
            instance.bubble = bubble;
        }
    }
    #endregion

    #region public methods

    void OnDrawGizmos()
	{
		Gizmos.color = (Color.green + Color.blue) / 2;
		Gizmos.DrawWireSphere(m_transform.position, 1.0f);
	}
	#endregion

	#region private methods
    public override void SetVisible(bool bIsVisible)
    {
    }

    protected override void FixedUpdate()
	{
		Boolean bIsInside = m_trafficManager.IsInsideTraffic(this);
		// Transitions
		if (m_isInsideTraffic)
		{
			if (!bIsInside)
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
			if (bIsInside)
			{
				m_isInsideTraffic = true;
				// Tell the traffic manager that this AI needs a bubble
				m_trafficManager.AddPNJ(this);
				InsideTrafficUpdate();
			}
			else
			{
				OutsideTrafficUpdate();
			}
		}
	}

	void Update()
	{
		if (m_isInsideTraffic && visual != null)
		{
			Vector3 v3Forward = m_transform.forward;
			Vector3 v3VisualForward = visual.transform.forward;
			// The difference in heading between the visual and this transform, in degrees.
			float fRotZDelta = (180 / Mathf.PI) * (Mathf.Atan2(v3VisualForward.z, v3VisualForward.x)
				- Mathf.Atan2(v3Forward.z, v3Forward.x));
			if (m_prevPoint != null && m_nextPoint != null)
			{
				// Wheel speed is scaled by the length of the current segment.
				visual.UpdateWheelsRotation(speed * (m_nextPoint.v3Position - m_prevPoint.v3Position).magnitude, fRotZDelta);
			}
		}
	}

	void InsideTrafficUpdate()
	{
		// Standard traffic updade
		base.FixedUpdate();

        // With 10 points per bubble, bubble 4 and a local index of 2.5, the global index is
        // 4*7+2.5 = 30.5.
        int nNumPointsPerBubble = instance.bubble.pathPoints.Count - 3;
		GlobalPathIndex = instance.bubble.nGlobalBubbleIndex * nNumPointsPerBubble + instance.fBubblePathIndex;
    }


	void OutsideTrafficUpdate()
	{
		// Outside traffic the index simply moves forward at the current speed.
		GlobalPathIndex += speed * Time.deltaTime;
	}
	#endregion
}
