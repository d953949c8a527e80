using UnityEngine;

/// <summary>
/// Per-race statistics of the player's car: cash earned per activity (Stats keys), the longest
/// single drift, crashes and police escapes.
/// </summary>
public class lwCar_Stats : MonoBehaviour
{
	private float[] m_Stats = new float[(int)Stats.nRewardCount + 1];

	public int CrashCount { get; private set; }

	/// <summary>
	/// Police roadblocks passed without a crash (counted by the TrafficManager).
	/// </summary>
	public int PoliceAvoidedCount { get; set; }

	/// <summary>
	/// Adds an amount to a key's total. A drift also updates LongestDrift when it beats it.
	/// </summary>
	public void AddStats(Stats stat, float fValue)
	{
		m_Stats[(int)stat] += fValue;
		if (stat == Stats.Drift && fValue > m_Stats[(int)Stats.LongestDrift])
		{
			m_Stats[(int)Stats.LongestDrift] = fValue;
		}
	}

	public float GetStats(Stats stat)
	{
		return m_Stats[(int)stat];
	}

	public void AddCrash()
	{
		++CrashCount;
	}

	/// <summary>
	/// Cash of the race: the floored totals of drift, jump, smoke, stick, dodge and truck, as the
	/// end box sums them.
	/// </summary>
	public int GetCashGain()
	{
		int nCash = 0;
		for (int i = (int)Stats.Drift; i <= (int)Stats.Truck; ++i)
		{
			nCash += Mathf.FloorToInt(m_Stats[i]);
		}
		return nCash;
	}
}
