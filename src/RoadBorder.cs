using UnityEngine;

/// <summary>
/// Border along a road segment. It carries no geometry of its own in this build.
/// </summary>
public class RoadBorder : MonoBehaviour
{
}
