/*
 * Shifts this object horizontally by how far the referenced left background sits from an expected
 * X of -512, so this object keeps its offset relative to that background.
 */
using UnityEngine;

public class TinyBarPlacement : MonoBehaviour {
	public EZScreenPlacement m_leftBG;
	private float m_fInitPosLeft;
	private float m_fMineInitPos;
	private float m_fEZUpdatePosLeft;

	void Awake()
	{
		m_fInitPosLeft = - 512.0f;
	}
	
	// Use this for initialization
	void Start () 
	{
		m_fEZUpdatePosLeft = m_leftBG.transform.localPosition.x;
		
		float diff = 0.0f;
		float newPosX = 0.0f;
		
		// Either branch adds the left X minus -512; e.g. a left X of -480 moves this object right
		// by 32.
		if (m_fInitPosLeft > m_fEZUpdatePosLeft) {
			diff = m_fEZUpdatePosLeft - m_fInitPosLeft;
			newPosX = transform.localPosition.x + diff;
		} 
		else if (m_fInitPosLeft <= m_fEZUpdatePosLeft) {
			diff = m_fEZUpdatePosLeft - m_fInitPosLeft;
			newPosX = transform.localPosition.x + diff;
		}
		
		transform.localPosition = new Vector3(newPosX, transform.localPosition.y, transform.localPosition.z);
	}
}
