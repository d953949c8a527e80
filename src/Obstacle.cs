/// <summary>
/// Kinds of obstacle placed on the road.
/// </summary>
public enum Obstacle
{
	Accident
}
