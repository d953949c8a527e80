using UnityEngine;

/// <summary>
/// Dynamic reflection of the car body, added on high quality settings. Renders nothing in this
/// build; it keeps the light the reflection follows.
/// </summary>
public class DynCubeMap : MonoBehaviour
{
	public Light mainLight;
}
