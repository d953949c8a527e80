using UnityEngine;

/// <summary>
/// The paint colours of one car and the one it is delivered in.
/// </summary>
[System.Serializable]
public class CarColors
{
	public Color[] ColorArray;
	public int nDefaultColorIndex;
}
