using UnityEngine;

/// <summary>
/// Car settings. esp (stability control) is on while the player does not drift; lwCar_Control
/// reads it to damp the yaw spin that steering does not ask for.
/// </summary>
public class lwCar_Settings : MonoBehaviour
{
	public bool esp = true;
}
