// Stand-in for Unity's standard-assets image effect MotionBlur, written for this game's scripts.
// A plain holder: nothing is rendered.
using UnityEngine;

public class MotionBlur : MonoBehaviour
{
	public float blurAmount = 0.8f;
}
