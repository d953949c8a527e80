// Stand-in for Unity's standard-assets image effect GlowEffect, written for this game's scripts.
// A plain holder: nothing is rendered.
using UnityEngine;

public class GlowEffect : MonoBehaviour
{
	public float glowIntensity = 1.5f;
	public Color glowTint = new Color(1f, 1f, 1f, 0f);
}
