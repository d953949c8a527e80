// Stand-in for EZGUI's EZScreenPlacement; the game only reads its transform and toggles its object.
using UnityEngine;

public class EZScreenPlacement : MonoBehaviour
{
}
