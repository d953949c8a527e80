/*
 * Lays out nine sprites as a resizable framed box around this object's centre. SetSize stores
 * width, height and border, then sizes the corners as border squares, the top and bottom edges to
 * the width and the side edges to the height, and places each on the box edges. Start applies the
 * stored fields, and ExecuteInEditMode makes it run in the editor too.
 */
using UnityEngine;

[ExecuteInEditMode]
public class GUI9Box : MonoBehaviour
{
	public PackedSprite[]		m_nineparts;

	public float				m_fWidth = 120.0f;
	public float				m_fHeight = 140.0f;
	public float				m_fBorder = 4.0f;

	// Use this for initialization
	void Start ()
	{
		SetSize(m_fWidth, m_fHeight, m_fBorder);
	}

	public void SetSize(float fDx, float fDy, float fBorder)
	{
		m_fWidth = fDx;
		m_fHeight = fDy;
		m_fBorder = fBorder;

		// Parts 0 to 8 run row by row from the top left; with a 120 by 140 box, part 0 sits at
		// (-60, 70).
		m_nineparts[0].SetSize(m_fBorder, m_fBorder);
		m_nineparts[0].transform.localPosition = new Vector3(-m_fWidth * 0.5f, m_fHeight * 0.5f, 0.0f);
		
		m_nineparts[1].SetSize(m_fWidth, m_fBorder);
		m_nineparts[1].transform.localPosition = new Vector3(0.0f, m_fHeight * 0.5f, 0.0f);
		
		m_nineparts[2].SetSize(m_fBorder, m_fBorder);
		m_nineparts[2].transform.localPosition = new Vector3(m_fWidth * 0.5f, m_fHeight * 0.5f, 0.0f);
		
		m_nineparts[3].SetSize(m_fBorder, m_fHeight);
		m_nineparts[3].transform.localPosition = new Vector3(-m_fWidth * 0.5f, 0.0f, 0.0f);
		
		// The centre is sized but never moved, so it keeps its own local position.
		m_nineparts[4].SetSize(fDx, fDy);
		
		m_nineparts[5].SetSize(m_fBorder, m_fHeight);
		m_nineparts[5].transform.localPosition = new Vector3(m_fWidth * 0.5f, 0.0f, 0.0f);
		
		m_nineparts[6].SetSize(m_fBorder, m_fBorder);
		m_nineparts[6].transform.localPosition = new Vector3(-m_fWidth * 0.5f, -m_fHeight * 0.5f, 0.0f);
		
		m_nineparts[7].SetSize(m_fWidth, m_fBorder);
		m_nineparts[7].transform.localPosition = new Vector3(0.0f, -m_fHeight * 0.5f, 0.0f);
		
		m_nineparts[8].SetSize(m_fBorder, m_fBorder);
		m_nineparts[8].transform.localPosition = new Vector3(m_fWidth * 0.5f, -m_fHeight * 0.5f, 0.0f);
	}
}
