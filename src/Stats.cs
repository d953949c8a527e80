/// <summary>
/// Keys of the per-race statistics kept by lwCar_Stats. The first six hold cash earned per
/// activity; LongestDrift holds the largest single drift; nRewardCount ends the list.
/// </summary>
public enum Stats
{
	Drift,
	Jump,
	Smoke,
	Stick,
	Dodge,
	Truck,
	LongestDrift,
	nRewardCount
}
