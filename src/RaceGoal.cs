/// <summary>
/// Kinds of race goal: final ranking, race time, crash limit, and cash or truck totals.
/// </summary>
public enum RaceGoal
{
	Ranking,
	RaceTime,
	MaxCrashCount,
	TotalDriftCash,
	TotalJumpCash,
	TotalTruckCount,
	TotalSmokeCash,
	TotalStickCash,
	TotalDodgeCash,
	SingleDriftCash,
	SingleJumpCash,
	TotalCash,
	PoliceWithoutCrash
}
