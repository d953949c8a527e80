/// <summary>
/// Difficulty of the AI opponents of a race; its integer value indexes
/// GameConfig.AIDifficultyStartLevel and AIDifficultyEndLevel.
/// </summary>
public enum AIDifficulty
{
	Easy,
	Medium,
	Hard
}
