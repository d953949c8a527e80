using UnityEngine;

/// <summary>
/// Obstacle standing on the road (walls layer). Its forward axis runs along the road.
/// </summary>
public class RoadObstacle : MonoBehaviour
{
	public Obstacle type = Obstacle.Accident;
}
