using UnityEngine;

/// <summary>
/// Draws its object's mesh as a wireframe, as the menu shows a car not bought yet: the solid
/// renderer is off while the wireframe is on.
/// </summary>
public class WireFrame : MonoBehaviour
{
	public bool m_bWireFrame = false;

	void Awake()
	{
		m_bWireFrame = true;
		renderer.enabled = false;
	}

	/// <summary>
	/// Back to the solid mesh.
	/// </summary>
	public void DisableWireFrame()
	{
		m_bWireFrame = false;
		renderer.enabled = true;
	}
}
