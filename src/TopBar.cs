/*
 * Drives the race-selection bar. It slides in and out vertically with a cosine ease alongside a
 * TextBar, tags each race button with a RaceButtonData, and tracks the selected race, cup and
 * cup-race index. Update copies hover and press states from each button's InvisibleButton child
 * onto the visible button. In career mode it also locks any race whose previous cup race has no
 * stars. A first click on a race selects it and shows its name plus a best time or the next star's
 * goals; a second click on the same race starts it through StartClicked.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Payload stored in UIButton.data. The cup fields start at -1 and are filled in by
/// TopBarXSlide.SetupCup.
/// </summary>
[System.Serializable]
public class RaceButtonData {
	public int m_nGlobalRaceIndex;
	public int m_nCupIndex;
	public int m_nCupRaceIndex;
	
	public RaceButtonData(int GlobalIdx, int CupIdx, int CupRaceIdx)
	{
		m_nGlobalRaceIndex	= GlobalIdx;
		m_nCupIndex			= CupIdx;
		m_nCupRaceIndex		= CupRaceIdx;
	}
}

public class TopBar : MonoBehaviour {
	public TopBarXSlide m_TopBarXSlide;
	public UIButton[] m_RaceButtonArray;
	public PackedSprite[] m_RaceLockArray;
	
	public float m_fTransitionDuration = 1.0f;
	
	public float m_fZ = 200.0f;
	
	public TextBar m_TextBar;
	
	private float m_fHiddenY;
	private float m_fVisibleY;
	
	private float m_fBarHeight = 161.0f;
	
	public bool m_bIsVisible = false;
	
	private bool m_bTransitionning = false;
	/// <summary>
	/// -1 means no race is selected. m_nSelectedRace indexes both m_RaceButtonArray and
	/// m_RaceLockArray, so those two arrays must line up.
	/// </summary>
	private int	m_nSelectedRace = -1;
	private int	m_nSelectedCup = -1;
	private int	m_nSelectedCupRaceIdx = -1;
	
	public Color StartTextDisabledColor = new Color(0.2f, 0.2f, 0.2f, 0.2f);
	public Color StartTextEnabledColor = new Color(1, 1, 1, 1);
	
	// Use this for initialization
	void Start()
	{
		// The visible Y is one bar height above -Camera2D.s_Height, and the hidden Y is one bar
		// height below that; e.g. with s_Height 768, visible is -607 and hidden is -768.
		m_fVisibleY = m_fBarHeight - Camera2D.s_Height;
		m_fHiddenY = m_fVisibleY - m_fBarHeight;
		
		transform.localPosition = new Vector3(0, m_fHiddenY, m_fZ);
		
		for(int i = 0; i < m_RaceButtonArray.Length; ++i) 
		{
			// The click handler and the data live on the InvisibleButton child, not on the visible
			// button. GlobalRaceIndex starts as the array index.
			m_RaceButtonArray[i].transform.Find("InvisibleButton").GetComponent<UIButton>().SetValueChangedDelegate(RaceClicked);
			m_RaceButtonArray[i].transform.Find("InvisibleButton").GetComponent<UIButton>().data = new RaceButtonData(i, -1, -1);
		}
		
		if(m_TopBarXSlide != null)
		{
			// Puts the hidden-race root at world Y of -2 * m_fHiddenY; e.g. a hidden Y of -768
			// places it at +1536.
			m_TopBarXSlide.m_HiddenRaceRoot.transform.position = Vector3.down * 2 * m_fHiddenY;
		}
	}
	
	// Update is called once per frame
	void Update()
	{
		GameContext gc = GameSingleton.Instance.context;	
		// Highlight states are synced first, so the lock pass below can still set a button to
		// DISABLED in the same frame.
		ButtonManagerCup(m_RaceButtonArray);
		for(int i = 0; i < m_RaceButtonArray.Length; ++i)
		{
			RaceButtonData buttonData = (RaceButtonData)m_RaceButtonArray[i].transform.Find("InvisibleButton").GetComponent<UIButton>().data;
			
			if(gc.raceMode == RaceMode.Career)
			{
				// Cup race 0 is never locked. Any later cup race stays locked while the previous
				// cup race has zero stars.
				if(buttonData.m_nCupIndex != -1 && buttonData.m_nCupRaceIndex > 0)
				{
					if(gc.GetCupRaceStarCount(buttonData.m_nCupIndex, buttonData.m_nCupRaceIndex - 1) == 0)
					{
						m_RaceButtonArray[i].SetControlState(UIButton.CONTROL_STATE.DISABLED);
						m_RaceLockArray[i].renderer.enabled = true;
					}
					else
					{
						// Unlocking only hides the lock sprite; the button's control state is not
						// changed here.
						m_RaceLockArray[i].renderer.enabled = false;
					}
				}
			}
			// FreeRun mode
			else
			{
				// Outside career mode, a disabled button is set back to NORMAL and its lock is
				// hidden.
				if(m_RaceButtonArray[i].controlState == UIButton.CONTROL_STATE.DISABLED)
				{
					m_RaceButtonArray[i].SetControlState(UIButton.CONTROL_STATE.NORMAL);
					m_RaceLockArray[i].renderer.enabled = false;
				} 
			}
			
		} 
		
		
	}
	
	public void SetupFreeRun() {
		m_nSelectedRace = -1;
		m_nSelectedCup = -1;
		m_nSelectedCupRaceIdx = -1;
		
		m_TopBarXSlide.SetupFreeRun();
	}
	
	public void ReSetupCup()
	{
		// Acts only once a cup is selected. After a free-run or multi setup the cup is -1, so
		// nothing happens.
		if(m_nSelectedCup != -1)
		{
			m_TopBarXSlide.SetupCup(m_nSelectedCup);
		}
	}
	
	public void SetupCup(int nCupIndex) {
		m_nSelectedRace = -1;
		m_nSelectedCup = nCupIndex;
		m_nSelectedCupRaceIdx = -1;
		m_TopBarXSlide.SetupCup(nCupIndex);
	}
	
	public void SetupMulti()
	{
		m_nSelectedRace = -1;
		m_nSelectedCup = -1;
		m_nSelectedCupRaceIdx = -1;
		m_TopBarXSlide.SetupFreeRun();
	}
	
	
	public bool isTransitionning()
	{
		// Reports busy while either this bar or the text bar is sliding.
		return m_bTransitionning || m_TextBar.isTransitionning();
	}
	
	public void SetVisible(bool bVisible) {
		// Calls are ignored while this bar slides. Unlike TextBar, a request that matches the
		// current state still runs a full-length slide that does not move the bar.
		if (!m_bTransitionning)
		{
			StartCoroutine(YSlide(bVisible));
			m_TextBar.SetVisible(bVisible);
			
			if (bVisible)
			{
				switch(GameSingleton.Instance.context.raceMode)
				{
					case RaceMode.FreeRun:
					case RaceMode.Multi:
						m_TextBar.SetText(lwLangManager.GetInstance().GetString("str_menu_select"));
						break;
					case RaceMode.Career:
						// Career text is the cup name plus the select prompt. Cup index 0 becomes
						// the key str_menu_cup01 through the two-digit format.
						m_TextBar.SetText(lwLangManager.GetInstance().GetString("str_menu_cup" + string.Format("{0:00}", m_nSelectedCup + 1)) + " : " + lwLangManager.GetInstance().GetString("str_menu_select"));
						break;
				}
			}
			// Hide
			if (!bVisible && m_nSelectedRace!= -1)
			{
				m_RaceButtonArray[m_nSelectedRace].SetControlState(UIButton.CONTROL_STATE.NORMAL);
				m_RaceLockArray[m_nSelectedRace].renderer.enabled = false;
				m_nSelectedRace = -1;
			}
		}
	}
	
	protected IEnumerator YSlide(bool bVisible) {
		m_bTransitionning = true;
		
		float fTransitionRatio = 0.0f;
		// Starts from the last settled state, not from the bar's current position.
		float fStartY = m_bIsVisible ? m_fVisibleY : m_fHiddenY;
		float fEndY = bVisible ? m_fVisibleY : m_fHiddenY;
		while(fTransitionRatio < 1.0)
		{
			fTransitionRatio = Mathf.Clamp01(fTransitionRatio + Time.deltaTime / m_fTransitionDuration);
			float fLerpParam = 0.5f - Mathf.Cos(fTransitionRatio * Mathf.PI) * 0.5f;
			transform.localPosition = new Vector3(0, Mathf.Lerp(fStartY, fEndY, fLerpParam), m_fZ);
			yield return null;
		}		
		transform.localPosition = new Vector3(0, fEndY, m_fZ);
		m_bIsVisible = bVisible;

		m_bTransitionning = false;
	}
	
	public void RaceClicked(IUIObject obj) {
		// Make this track appear as selected
		UIButton btn = (UIButton) obj;
		
		RaceButtonData pData = (RaceButtonData)btn.data;
		
		// A first click selects. A click on the selected race starts it unless its visible button
		// is disabled. A click on another race moves the selection.
		if(m_nSelectedRace == -1)
		{
			// Marks the InvisibleButton ACTIVE; ButtonManagerCup then copies that state onto the
			// visible button and shows its Go sprite.
			btn.SetControlState(UIButton.CONTROL_STATE.ACTIVE);
			m_nSelectedRace = pData.m_nGlobalRaceIndex;
			m_nSelectedCup = pData.m_nCupIndex;
			m_nSelectedCupRaceIdx = pData.m_nCupRaceIndex;
		}
		// Double click on a track start the game
		else if(m_nSelectedRace == pData.m_nGlobalRaceIndex)
		{
			if(m_RaceButtonArray[m_nSelectedRace].controlState != UIButton.CONTROL_STATE.DISABLED)
			{
				StartClicked(obj);
			} 
		}
		else
		{
			// Resets the old race's button before taking the new race's indices.
			m_RaceButtonArray[m_nSelectedRace].SetControlState(UIButton.CONTROL_STATE.NORMAL);
			m_RaceLockArray[m_nSelectedRace].renderer.enabled = false;
			m_nSelectedRace = pData.m_nGlobalRaceIndex;
			m_nSelectedCup = pData.m_nCupIndex;
			m_nSelectedCupRaceIdx = pData.m_nCupRaceIndex;
		}
		
		GameSingleton.Instance.context.PlayOneShotSFX(SFX.Validate);
		
		RaceMode mode = GameSingleton.Instance.context.raceMode;
		
		if(m_nSelectedRace == -1)
		{
			m_TextBar.SetVisible(true);
		}
		else
		{
			m_TextBar.SetVisible(true);
			string text = lwLangManager.GetInstance().GetString("str_menu_track" + m_nSelectedRace);
			if(mode == RaceMode.FreeRun || mode == RaceMode.Multi)
			{
				float fBestTime = GameSingleton.Instance.context.GetFreeRunBestTime(m_nSelectedRace);
				if(fBestTime > 0)
				{
					// Example: 83.456 s gives centisecond 45, then second 83 becomes 23 with
					// minute 1, shown as 01:23.45.
					int centisecond = (int)(Mathf.Floor(fBestTime * 100)) % 100;
					int second = (int)Mathf.Floor(fBestTime);
					int minute = second / 60;
					second %= 60;
					text += " - " + lwLangManager.GetInstance().GetString("str_menu_besttime") + ": " + string.Format("{0:00}:{1:00}.{2:00}", minute, second, centisecond);
				}
			}
			else if(mode == RaceMode.Career)
			{
				int starCount = GameSingleton.Instance.context.GetCupRaceStarCount(m_nSelectedCup, m_nSelectedCupRaceIdx);
				// Shows the goals for the next star: 0 stars uses Star1Goals, 1 uses Star2Goals,
				// and 2 or 3 use Star3Goals. At 4 or more, only the track name is shown.
				if(starCount < 4)
				{
					lwLangManager langMgr = lwLangManager.GetInstance();
					
					RaceConfig raceConfig = AssetHolder.get().GetCupConfig(m_nSelectedCup).m_Races[m_nSelectedCupRaceIdx];
					Goal[] goals = null;
					if(starCount == 0)
					{
						goals = raceConfig.Star1Goals;
					}
					else if(starCount == 1)
					{
						goals = raceConfig.Star2Goals;
					}
					else if(starCount == 2 || starCount == 3)
					{
						goals = raceConfig.Star3Goals;
					}
					if(goals != null && goals.Length > 0)
					{
						text += " - " + langMgr.GetString("str_menu_G" + (starCount + 1) + "Star");
						for(int i = 0, n = goals.Length; i < n; ++i)
						{
							if(i != 0)
							{
								text += ", ";
							}
							text += goals[i].GetDescription();
						}
					}
				}
			}
			m_TextBar.SetText(text);
		}
	}
	
	public void StartClicked(IUIObject obj) { 
		GameContext gctx = GameSingleton.Instance.context;
		gctx.PlayOneShotSFX(SFX.Validate);
		// Hands the selection to the shared GameContext before the race starts. StartRace runs as
		// a coroutine on this component, so it stops if this object is disabled or destroyed.
		gctx.selectedRace = m_nSelectedRace;
		gctx.cupIdx = m_nSelectedCup;
		gctx.cupRaceIdx = m_nSelectedCupRaceIdx;
		
		RootMenu rootMenu = (RootMenu)FindObjectOfType(typeof(RootMenu));
		
		StartCoroutine(rootMenu.StartRace());
	}
	
	public void ButtonManagerCup(UIButton[] butArray)
	{
		if(butArray != null)
		{
			for(int buttIdx = 0; buttIdx < butArray.Length; ++buttIdx)
			{
				// The InvisibleButton child receives the input, and its state decides how the
				// visible button looks.
				UIButton testMouse = butArray[buttIdx].transform.FindChild("InvisibleButton").GetComponent<UIButton>();
				
				if(testMouse.controlState == UIButton.CONTROL_STATE.OVER || testMouse.controlState == UIButton.CONTROL_STATE.ACTIVE)
				{			
					// ItemSelected is shown while the button is hovered or pressed, even when the
					// visible button is disabled.
					butArray[buttIdx].transform.FindChild("ItemSelected").gameObject.active = true;
					
					if(butArray[buttIdx].controlState != UIButton.CONTROL_STATE.DISABLED)
					{
						// A hover never turns an ACTIVE visible button back to OVER.
						if(testMouse.controlState == UIButton.CONTROL_STATE.OVER && butArray[buttIdx].controlState != UIButton.CONTROL_STATE.ACTIVE)
						{
							butArray[buttIdx].SetControlState(UIButton.CONTROL_STATE.OVER);		
						}
						
						if(testMouse.controlState == UIButton.CONTROL_STATE.ACTIVE)
						{
							butArray[buttIdx].SetControlState(UIButton.CONTROL_STATE.ACTIVE);
							butArray[buttIdx].transform.Find("Go").renderer.enabled = true;
						}
					}
				}
				else
				{					
					butArray[buttIdx].transform.FindChild("ItemSelected").gameObject.active = false;

					// Leaving only resets buttons that are neither ACTIVE nor DISABLED, so a
					// selected race keeps its Go sprite.
					if(butArray[buttIdx].controlState != UIButton.CONTROL_STATE.ACTIVE && butArray[buttIdx].controlState != UIButton.CONTROL_STATE.DISABLED)
					{
						if(testMouse.controlState == UIButton.CONTROL_STATE.NORMAL)
						{
							butArray[buttIdx].transform.Find("Go").renderer.enabled = false;
							butArray[buttIdx].SetControlState(UIButton.CONTROL_STATE.NORMAL);
						}
					}
				}
			}		
		}
	}
}
