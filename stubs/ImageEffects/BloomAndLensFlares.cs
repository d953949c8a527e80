// Stand-in for Unity's standard-assets image effect BloomAndLensFlares, written for this game's scripts.
// A plain holder: the game only switches it on and off (Behaviour.enabled); nothing is rendered.
using UnityEngine;

public class BloomAndLensFlares : MonoBehaviour
{
}
