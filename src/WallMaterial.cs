/// <summary>
/// Kind of the side walls of a road segment.
/// </summary>
public enum WallMaterial
{
	Slide,
	Invisible
}
