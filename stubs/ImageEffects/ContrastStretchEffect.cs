// Stand-in for Unity's standard-assets image effect ContrastStretchEffect, written for this game's scripts.
// A plain holder: nothing is rendered.
using UnityEngine;

public class ContrastStretchEffect : MonoBehaviour
{
	public float limitMinimum = 0.2f;
	public float limitMaximum = 0.6f;
}
