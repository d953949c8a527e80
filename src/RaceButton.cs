using UnityEngine;

/// <summary>
/// A race button of the top bar: its UIButton, the stars won on the race, and the "InvisibleButton"
/// child that takes the clicks.
/// </summary>
public class RaceButton : MonoBehaviour
{
	public UIButton m_Button;
	public PackedSprite[] m_StarArray;

	/// <summary>
	/// Shows the first nStarCount stars (0 to 3) and hides the others.
	/// </summary>
	public void ShowStar(int nStarCount)
	{
		for(int i = 0; i < m_StarArray.Length; ++i)
		{
			m_StarArray[i].renderer.enabled = i < nStarCount;
		}
	}
}
