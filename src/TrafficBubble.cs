using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnitySteer.Helpers;

/// <summary>
/// Traffic bubble.
/// A Traffic bubble is a subpart of a track. This represent the interest zone of the traffic system
/// </summary>
public class TrafficBubble
{
	/// <summary>
	/// The bubble index in the tracks bubbles list
	/// </summary>
	public int nGlobalBubbleIndex;
	/// <summary>
	/// The bubble initial position
	/// </summary>
	public Vector3 v3Position = Vector3.zero;
	/// <summary>
	/// The bubble path
	/// </summary>
	public IList<PathPoint> pathPoints;
	/// <summary>
	/// Individual circular linked list of instances (one list per lane)
	/// </summary>
	public TrafficInstance[][] trafficInstanceArrays;
	/// <summary>
	/// Available lane count for this bubble (later used with bonus (cars that desappear) during gameplay)
	/// </summary>
	public int nAvailableLaneCount = 1;
	/// <summary>
	///  Lane to remove during gameplay
	/// </summary>
	public int nBonusTruckLaneIndex = -1;
	public bool bIsBubbleBeforeRaceEnd = true;
	/// <summary>
	/// Are the bubble's visual set to tunnel
	/// </summary>
	public bool bIsTunnel;
	/// <summary>
	/// The obstacle
	/// </summary>
	public ISphericalObstacle obstacle;

	/// <summary>
	/// The finalizer runs on the GC thread and only clears managed fields here.
	/// </summary>
	~TrafficBubble()
	{
		Cleanup ();
	}

	/// <summary>
	/// Resets to the same defaults as the field initializers, except bIsBubbleBeforeRaceEnd, which
	/// is left as is.
	/// </summary>
	public void Cleanup()
	{
		v3Position = Vector3.zero;
		nGlobalBubbleIndex = 0;
		pathPoints = null;
		nAvailableLaneCount = 1;
		nBonusTruckLaneIndex = -1;
		bIsTunnel = false;
		obstacle = null;

		if (trafficInstanceArrays != null) 
		{
			for (int i = 0; i < trafficInstanceArrays.Length; i++) 
			{
				TrafficInstance[] tiElt = trafficInstanceArrays [i];
				if(tiElt != null)
				{
					for(int j = 0; j < tiElt.Length; ++j)
					{
						TrafficInstance tiInn = tiElt[j];
						if(tiInn != null)
						{
							tiInn.Cleanup();
						}
					}
				}
				// Each lane slot is nulled even when it held null, then the whole array is
				// dropped.
				trafficInstanceArrays[i] = null;
			}
		}
		trafficInstanceArrays = null;
	}
}
