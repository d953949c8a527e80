using UnityEngine;

/// <summary>
/// Draws indexes 0..n-1 at random without repeating one until all have been drawn.
/// </summary>
public class RndArray
{
	private bool[] m_Chosen;

	public RndArray(int nCount)
	{
		m_Chosen = new bool[nCount];
	}

	public void SetValueAsChoosen(int nValue)
	{
		if (nValue >= 0 && nValue < m_Chosen.Length)
		{
			m_Chosen[nValue] = true;
		}
	}

	/// <summary>
	/// Returns an index not drawn yet; once every index is drawn, all become free again.
	/// </summary>
	public int ChooseValue()
	{
		int nFree = 0;
		foreach (bool b in m_Chosen)
		{
			if (!b) ++nFree;
		}
		if (nFree == 0)
		{
			for (int i = 0; i < m_Chosen.Length; ++i) m_Chosen[i] = false;
			nFree = m_Chosen.Length;
		}
		if (nFree == 0)
		{
			return 0;
		}

		int nPick = Random.Range(0, nFree);
		for (int i = 0; i < m_Chosen.Length; ++i)
		{
			if (m_Chosen[i]) continue;
			if (nPick == 0)
			{
				m_Chosen[i] = true;
				return i;
			}
			--nPick;
		}
		return 0;
	}
}
