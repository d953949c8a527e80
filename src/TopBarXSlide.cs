/*
 * Scrolls the row of race buttons horizontally between two screen-placed edges while the left or
 * right arrow is held. It lays the buttons out either as all tracks or as the races of one cup.
 * Each setup call reparents the buttons into slots, then ComputeSlideBounds derives the scroll
 * range from the last visible slot. Update clamps the position to that range and disables
 * whichever arrow has reached its end.
 */
using UnityEngine;

public class TopBarXSlide : MonoBehaviour {
	public EZScreenPlacement m_LeftPlacement;
	public EZScreenPlacement m_RightPlacement;
	
	public UIButton m_BGTopBarLeft;
	public UIButton m_BGTopBarRight;
	public UIButton m_LeftButton;
	public UIButton m_RightButton;
	
	public Transform[] m_RaceSlotArray;
	public RaceButton[] m_RaceButtonArray;
	public Transform m_HiddenRaceRoot;
	
	public float m_fSlideSpeed = 300.0f;
	
	int m_nRaceCount;
	float m_fMinX, m_fMaxX, m_fCenterX;
	float m_fLeftBound, m_fRightBound;
	bool m_bNoSlide = false;
	
	UIButton.CONTROL_STATE m_PrevLeftState;
	UIButton.CONTROL_STATE m_PrevRightState;
	
	float m_fBarLength = 1230.0f;
	int m_nVisibleButtonCount = 10;
	
	// Use this for initialization
	void Start () {
		// The count comes from the asset holder, or is fixed at 3 in the freemium build. The slot
		// and button arrays need at least that many entries.
		m_nRaceCount = AssetHolder.get().GetTrackCount();
		if(GameContext.FREEMIUM_VERSION)
		{
			m_nRaceCount = 3;
		}
		// The row scrolls between the inner edges of the two background pieces.
		m_fLeftBound = m_LeftPlacement.transform.localPosition.x + m_BGTopBarLeft.width;
		m_fRightBound = m_RightPlacement.transform.localPosition.x - m_BGTopBarRight.width;
		
		if(!GameContext.FREEMIUM_VERSION)
		{
			if(m_RaceSlotArray.Length != m_nRaceCount || m_RaceButtonArray.Length != m_nRaceCount)
			{
				Debug.LogError("RaceSlot count or RaceButton count is incorrect... prefab is surely broken");
			}
		}
	}
	
	// Update is called once per frame
	void Update () {
		if(!m_bNoSlide)
		{
			float fCurrentX = transform.localPosition.x;
			if(m_LeftButton.controlState == UIButton.CONTROL_STATE.ACTIVE)
			{
				// On pixel zone
				if(m_PrevLeftState != UIButton.CONTROL_STATE.ACTIVE)
				{
					// A fresh press jumps 100 units at once, then the row moves at m_fSlideSpeed
					// units per second.
					fCurrentX += 100;
				}
				
				fCurrentX += Time.deltaTime * m_fSlideSpeed;
			}
			else if(m_RightButton.controlState == UIButton.CONTROL_STATE.ACTIVE)
			{
				// On pixel zone
				if(m_PrevRightState != UIButton.CONTROL_STATE.ACTIVE)
				{
					fCurrentX -= 100;
				}
				
				fCurrentX -= Time.deltaTime * m_fSlideSpeed;
			}
			
			// Left raises X toward m_fMaxX and right lowers it toward m_fMinX. Reaching an end
			// disables that arrow, and moving away re-enables it.
			fCurrentX = Mathf.Clamp(fCurrentX, m_fMinX, m_fMaxX);
			
			if(fCurrentX == m_fMaxX)
			{
				m_LeftButton.SetControlState(UIButton.CONTROL_STATE.DISABLED);
			}
			else if(m_LeftButton.controlState == UIButton.CONTROL_STATE.DISABLED)
			{
				m_LeftButton.SetControlState(UIButton.CONTROL_STATE.NORMAL);
			}
			
			if(fCurrentX == m_fMinX)
			{
				m_RightButton.SetControlState(UIButton.CONTROL_STATE.DISABLED);
			}
			else  if(m_RightButton.controlState == UIButton.CONTROL_STATE.DISABLED)
			{
				m_RightButton.SetControlState(UIButton.CONTROL_STATE.NORMAL);
			}
			
			// Y and Z are forced to 0 every frame.
			transform.localPosition = new Vector3(fCurrentX, 0, 0);
			// Keeping the previous states lets the next frame detect a fresh press.
			m_PrevLeftState = m_LeftButton.controlState;
			m_PrevRightState = m_RightButton.controlState;
		}
	}
	
	public void SetupFreeRun() {
		for(int i = 0; i < m_nRaceCount; ++i)
		{
			m_RaceButtonArray[i].transform.parent = m_RaceSlotArray[i];
			m_RaceButtonArray[i].transform.localPosition = Vector3.zero;
			((RaceButtonData)m_RaceButtonArray[i].transform.Find("InvisibleButton").GetComponent<UIButton>().data).m_nGlobalRaceIndex = i;
			m_RaceButtonArray[i].ShowStar(0);
		}
		m_nVisibleButtonCount = m_nRaceCount;
		ComputeSlideBounds();
	}
	
	public void SetupCup(int nCupIndex)
	{
		for(int i = 0; i < m_nRaceCount; ++i)
		{
			// Every button is first parked under the hidden root; then only the cup's races are
			// moved into slots, in cup order.
			m_RaceButtonArray[i].transform.parent = m_HiddenRaceRoot;
			m_RaceButtonArray[i].transform.localPosition = Vector3.zero;
			((RaceButtonData)m_RaceButtonArray[i].transform.Find("InvisibleButton").GetComponent<UIButton>().data).m_nGlobalRaceIndex = i;
		}
		CupConfig cup = AssetHolder.get().GetCupConfig(nCupIndex);
		int visibleCount = cup.m_Races.Length;
		
		for(int i = 0; i < visibleCount; ++i)
		{
			// Slot i gets the button of the first track of cup race i.
			int raceIndex = (int)cup.m_Races[i].tracks[0];
			m_RaceButtonArray[raceIndex].transform.parent = m_RaceSlotArray[i];
			m_RaceButtonArray[raceIndex].transform.localPosition = Vector3.zero;
			((RaceButtonData)m_RaceButtonArray[raceIndex].transform.Find("InvisibleButton").GetComponent<UIButton>().data).m_nCupIndex = nCupIndex;
			((RaceButtonData)m_RaceButtonArray[raceIndex].transform.Find("InvisibleButton").GetComponent<UIButton>().data).m_nCupRaceIndex = i;
			m_RaceButtonArray[raceIndex].ShowStar(GameSingleton.Instance.context.GetCupRaceStarCount(nCupIndex, i));
			m_RaceButtonArray[raceIndex].m_Button.SetControlState(UIButton.CONTROL_STATE.NORMAL);
		}
		m_nVisibleButtonCount = visibleCount;
		ComputeSlideBounds();
	}
	
	public void ComputeSlideBounds()
	{	
		// Needs at least one visible button. Example: a last slot at X 1000 and a button width of
		// 120 give a length of 1120.
		m_fBarLength = m_RaceSlotArray[m_nVisibleButtonCount - 1].localPosition.x + m_RaceButtonArray[0].GetComponent<UIButton>().width;
		
		m_fMaxX = m_fLeftBound;
		m_fMinX = m_fRightBound - m_fBarLength;
		m_fCenterX = (m_fLeftBound + m_fRightBound) * 0.5f - m_fBarLength * 0.5f;
		
		// Example: bounds of -400 and 400 with a length of 600 give min -200 and max -400. Min is
		// not below max, so the row does not slide and is centered at X -300.
		m_bNoSlide = m_fMinX >= m_fMaxX;
		
		// When there is no sliding, ensure that the bar is centered relatively to the screen
		if(m_bNoSlide)
		{
			transform.localPosition = new Vector3(m_fCenterX, 0, 0);
			m_LeftButton.SetControlState(UIButton.CONTROL_STATE.DISABLED);
			m_RightButton.SetControlState(UIButton.CONTROL_STATE.DISABLED);
			m_LeftButton.renderer.enabled = false;
			m_RightButton.renderer.enabled = false;
		}
		else
		{
			// Set the bar to the initial position
			{
				// A sliding row starts at max X, which puts the first button at the left edge, so
				// only the right arrow is enabled.
				transform.localPosition = new Vector3(m_fMaxX, 0, 0);
				m_LeftButton.SetControlState(UIButton.CONTROL_STATE.DISABLED);
				m_RightButton.SetControlState(UIButton.CONTROL_STATE.NORMAL);
				m_LeftButton.renderer.enabled = true;
				m_RightButton.renderer.enabled = true;   
			}
		}
	}
}
