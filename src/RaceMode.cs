/// <summary>
/// Modes a race can be played in: FreeRun, Career or Multi.
/// </summary>
public enum RaceMode
{
	FreeRun,
	Career,
	Multi
}
