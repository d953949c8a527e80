using UnityEngine;

/// <summary>
/// Race clock of a network race: counts real time, so every peer measures the same duration
/// whatever its time scale.
/// </summary>
public class NetTimer : Timer
{
	private float m_fStartRealTime;
	private float m_fAccumulated;

	public override void StartTimer()
	{
		if (!isRunning)
		{
			m_fStartRealTime = Time.realtimeSinceStartup;
			isRunning = true;
		}
	}

	public override void PauseTimer()
	{
		if (isRunning)
		{
			m_fAccumulated += Time.realtimeSinceStartup - m_fStartRealTime;
			time = m_fAccumulated;
			isRunning = false;
		}
	}

	protected override void Update()
	{
		if (isRunning)
		{
			time = m_fAccumulated + Time.realtimeSinceStartup - m_fStartRealTime;
		}
	}
}
