using UnityEngine;

/// <summary>
/// Border along a road segment. It carries no geometry of its own in this build.
/// </summary>
[AddComponentMenu("Crazy Cars/Road/Road Border")]
public class RoadBorder : MonoBehaviour
{
}
