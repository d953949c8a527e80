/// <summary>
/// An AI car that the traffic manager moves between traffic bubbles.
/// </summary>
public interface IAI
{
	float GlobalPathIndex { get; }
	TrafficInstance Instance { get; set; }
	void SetTrafficBubble(TrafficBubble bubble);
}
