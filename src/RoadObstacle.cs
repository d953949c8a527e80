using UnityEngine;

/// <summary>
/// Obstacle standing on the road (walls layer). Its forward axis runs along the road.
/// </summary>
[AddComponentMenu("Crazy Cars/Road/Road Obstacle")]
public class RoadObstacle : MonoBehaviour
{
	public Obstacle type = Obstacle.Accident;
}
