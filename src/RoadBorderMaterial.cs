/// <summary>
/// Kind of the border built along a road segment.
/// </summary>
public enum RoadBorderMaterial
{
	Concrete
}
