/// <summary>
/// Quality levels, in the order of the engine's quality level indices.
/// </summary>
public enum CZC_QualityLevel
{
	Fastest,
	Fast,
	Simple,
	Good
}
