/// <summary>
/// The counters and records behind the achievements, kept in the save.
/// </summary>
[System.Serializable]
public struct SuccessData
{
	public int nMaximumCash;
	public int nBoughtUpgradeCount;
	public int nBoughtTuningCount;
	public int nBoughtCarCount;
	public int nFreeRunWonRaceCount;
	public int nArrivedFirstOneCount;
	public float fMinEarlyTime;
	public float fMaxEarlyTime;
	public int nArrivedLastOneCount;
	public int nFinishedCareerStarCount;
	public float fTotalDistance;
	public float fMaxDriftDistance;
	public float fDriftDistance;
	public float fMaxAirDistance;
	public float fAirDistance;
	public float fMaxBackTrackDuration;
	public float fMaxHighSpeedTime;
	public int nDodgedCarCount;
	public int nSmokedCarCount;
	public int nCrashCount;
	public int nTruckBonusCount;
	public float fTotalUsedBoost;
	public float fMaxUsedBoost;
	public int nPoliceWithoutAccidentCount;

	/// <summary>
	/// A new save: every record empty. The smallest lead starts above every threshold, so the first
	/// win can set it.
	/// </summary>
	public static SuccessData CreateDefault()
	{
		SuccessData data = new SuccessData();
		data.fMinEarlyTime = float.MaxValue;
		return data;
	}
}
