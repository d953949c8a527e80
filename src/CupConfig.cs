/// <summary>
/// A career cup: its races, and the cash to unlock it (0: unlocked from the start).
/// </summary>
[System.Serializable]
public class CupConfig
{
	public RaceConfig[] m_Races;
	public int m_nPriceToUnlock;
}
