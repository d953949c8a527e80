using UnityEngine;

/// <summary>
/// The bar of the player's title in the menu. The menu only holds a reference to it.
/// </summary>
public class PlayerTitleBar : MonoBehaviour
{
}
