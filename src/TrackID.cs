/// <summary>
/// The tracks of the game, in free-run order: the value is the global track index.
/// </summary>
public enum TrackID
{
	Beach,
	Seaport,
	City,
	Desert,
	Country,
	Mountain
}
