/// <summary>
/// Menu and race sounds. The value is the index into AssetHolder's SFX clip list.
/// </summary>
public enum SFX
{
	Validate,
	Back,
	Cash,
	Volume,
	Credits,
	RaceWon,
	RaceLost
}
