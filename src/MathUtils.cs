using UnityEngine;

public static class MathUtils
{
	/// <summary>
	/// Interpolates from start to end with an ease-in ease-out curve (3t² - 2t³).
	/// </summary>
	public static float Hermite(float start, float end, float value)
	{
		value = Mathf.Clamp01(value);
		return Mathf.Lerp(start, end, value * value * (3.0f - 2.0f * value));
	}
}
