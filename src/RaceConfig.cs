/// <summary>
/// One race: the tracks it runs on (tracks[0] gives its place in the free-run list), its AI
/// difficulty and level, its star goals and the cash each new star brings.
/// </summary>
[System.Serializable]
public class RaceConfig
{
	public TrackID[] tracks;
	public AIDifficulty difficulty;
	public int level;
	public Goal[] Star1Goals;
	public Goal[] Star2Goals;
	public Goal[] Star3Goals;
	public int[] StarBountyArray;
	public float trafficFactor = 1.0f;
	public int infringementThreshold;
}
