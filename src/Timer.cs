using UnityEngine;

/// <summary>
/// Race clock: counts game time (scaled, so slow motion slows it) from StartTimer until
/// PauseTimer.
/// </summary>
public class Timer : MonoBehaviour
{
	public float time { get; protected set; }

	public bool isRunning { get; protected set; }

	public virtual void StartTimer()
	{
		isRunning = true;
	}

	public virtual void PauseTimer()
	{
		isRunning = false;
	}

	protected virtual void Update()
	{
		if (isRunning)
		{
			time += Time.deltaTime;
		}
	}
}
