using UnityEngine;
using System;
using UnitySteer;

/// <summary>
/// Traffic instance.
/// This is a traffic element. It has a visual and can be non controlled (default), controlled by AI or controlled by player
/// </summary>
public class TrafficInstance
{
	private static int debugUID = 0;
	private string nameUID = string.Empty;

	public TrafficInstance()
	{
		// The counter is static and not thread safe; it only gives readable names for ToString.
		nameUID = "Instance_" + debugUID++;
	}

	/// <summary>
	/// The initial lane index.
	/// </summary>
	public int nInitialLaneIndex;
	/// <summary>
	/// The initial lane index. (useful to have a decimal index to change bubble)
	/// </summary>
	public float fLaneIndex;
	/// <summary>
	/// The f bubble path index.
	/// </summary>
	public float fBubblePathIndex;
	/// <summary>
	/// The bubble.
	/// </summary>
	public TrafficBubble bubble;
	/// <summary>
	/// The vehicle.
	/// </summary>
	public TrafficVehicleBase vehicle;
	/// <summary>
	/// The visual.
	/// </summary>
	public GameObject visual;
	/// <summary>
	/// The state flag.
	/// </summary>
	public StateFlag state; // is usable (current or previous bubble), is landmark/gyroscope is in the window (need to be visible as a physic object)

	
	/// <summary>
	/// Traffic state flag.
	/// </summary>
	[Flags]
	public enum StateFlag
	{
		/// <summary>
		/// Bit values so states can be combined; new members must use unused powers of two.
		/// </summary>
		None = 0
		, Usable = 1
		, InsideWindow = 2
		, Stopped = 4
	}
	
	/// <summary>
	/// Determines whether this instance has flag the specified flag; otherwise, <c>false</c>.
	/// </summary>
	/// <returns>
	/// <c>true</c> if this instance has flag the specified flag; otherwise, <c>false</c>.
	/// </returns>
	/// <param name='flag'>
	/// If set to <c>true</c> flag.
	/// </param>
	public bool HasFlag(StateFlag flag)
	{
		// True when all bits of the flag are set; HasFlag(None) is always true.
		return ((state & flag) == flag);
	}
	
	/// <summary>
	/// Sets the flag.
	/// </summary>
	/// <param name='flag'>
	/// Flag.
	/// </param>
	/// <param name='bIsOn'>
	/// If set to <c>true</c> b is on.
	/// </param>
	public void SetFlag(StateFlag flag, bool bIsOn)
	{
		if(bIsOn)
		{
			state |= flag;
		}
		else
		{
			state &= ~flag;
		}
	}

	~TrafficInstance()
	{
		Cleanup ();
	}

	public void Cleanup()
	{
		nInitialLaneIndex = 0;
		fLaneIndex = 0;
		fBubblePathIndex = 0;
		bubble = null;
		vehicle = null;
		visual = null;
		state = StateFlag.None;
	}

	public override string ToString()
	{
		// With no bubble, e.g. after Cleanup, the bubble index reads -1.
		return string.Format("[{0}] flags={5}, bubble index={1}, bubble path index={2}, vehicle={3}, visual={4}"
		                     , nameUID, bubble != null ? bubble.nGlobalBubbleIndex : -1, fBubblePathIndex, vehicle, visual, state);
	}
}
