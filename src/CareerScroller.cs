/*
 * Shows a scrolling window of cup buttons in which slot i displays cup m_nTopButtonCupIdx + i.
 * Scrolling only changes that offset, and UpdateRenderers then redraws names, star counts, locks
 * and arrow states. Init must run first: it stores the cup count and TopBar, tags each button with
 * its slot, hooks up the click handler and starts one endless scaling coroutine per button. A
 * click opens the TopBar for a cup only when that cup is unlockable or is cup 0.
 */
using UnityEngine;
using System.Collections;


public class CareerScroller : MonoBehaviour {

	/// <summary>
	/// The index of the cup shown in the first slot; each slot's index is added to it.
	/// </summary>
	private int m_nTopButtonCupIdx;

	public UIButton[] ArrowButtonArray;
	public UIButton[] CupButtonArray;
	public PackedSprite[] LockArray;
    public PackedSprite[] DollarArray;
	public SpriteText[] m_StarTextArray;
	public PackedSprite[] m_StarSpriteArray;
    public BuyPopup m_BuyPopup;
	private TopBar m_TopBar;

	private int m_nCupCount;
	
	#region Button scaling

	/// <summary>
	/// Runs for the life of the component, one instance per button, and rescales the label each
	/// frame. The scale belongs to the slot, so it carries over when the window scrolls.
	/// </summary>
	public IEnumerator ButtonScaling(UIButton btn)
	{
		float currentScale = 1.0f;
		int nBtnIndex = (int) btn.data;
		GameContext context = GameSingleton.Instance.context;
		while (true)
		{
            if (context.IsCupUnlocked(nBtnIndex + m_nTopButtonCupIdx) || context.IsCupUnlockable(nBtnIndex + m_nTopButtonCupIdx))
            {
                switch (btn.controlState)
                {
                    case UIButton.CONTROL_STATE.DISABLED:
                        {
                            currentScale = 1.0f;
                            break;
                        }
                    case UIButton.CONTROL_STATE.OVER:
                        {
                            // The scale is clamped to 0.8–1.2. Hovering grows it by 4 per second,
                            // about 0.067 per frame at 60 fps, so it reaches 1.2 from 1.0 in three
                            // frames.
                            currentScale = Mathf.Clamp(currentScale + BuyPopup.m_fScaleUpSpeed * Time.deltaTime, BuyPopup.m_fScaleDownVal, BuyPopup.m_fScaleUpVal);
                            break;
                        }
                    case UIButton.CONTROL_STATE.ACTIVE:
                        {
                            // Pressing shrinks the scale by 6 per second, down to 0.8.
                            currentScale = Mathf.Clamp(currentScale - BuyPopup.m_fScaleDownSpeed * Time.deltaTime, BuyPopup.m_fScaleDownVal, BuyPopup.m_fScaleUpVal);
                            break;
                        }
                    default:
                        {
                            // Otherwise the scale eases back to 1.0 from either side, and each
                            // clamp is capped at 1.0 so it does not overshoot.
                            if (currentScale > 1.0f)
                            {
                                currentScale = Mathf.Clamp(currentScale - BuyPopup.m_fScaleDownSpeed * Time.deltaTime, 1.0f, BuyPopup.m_fScaleUpVal);
                            }
                            else
                            {
                                currentScale = Mathf.Clamp(currentScale + BuyPopup.m_fScaleUpSpeed * Time.deltaTime, BuyPopup.m_fScaleDownVal, 1.0f);
                            }
                            break;
                        }
                }
            }
            else
            {
                // Cups that are neither unlocked nor unlockable stay at scale 1.0.
                currentScale = 1.0f;
            }
			btn.spriteText.transform.localScale = new Vector3(currentScale, currentScale, 1);
			
			yield return null;
		}
	}	
	#endregion	
	

	public void Init(int nTopButtonCupIdx, TopBar topBar)
	{
        m_nCupCount = AssetHolder.get().GetCupCount();
		m_TopBar = topBar;
		
		for (int i=0, nMax=CupButtonArray.Length; i<nMax; ++i)
		{
			UIButton btn = CupButtonArray[i];
			// The button stores its slot rather than a cup index, so handlers add the current
			// offset.
			btn.data = i;
			btn.SetValueChangedDelegate(CupButtonClicked);
			StartCoroutine(ButtonScaling(btn));
		}
	
		m_nTopButtonCupIdx = nTopButtonCupIdx;
		UpdateRenderers();
	}
	
	public void SetCupFocus(int nFocus)
	{
		// Places the focused cup in the fourth slot: focus 7 gives offset 4, and focus 0 to 2
		// gives 0.
		if (nFocus < 3)
		{
			m_nTopButtonCupIdx = 0;
		}
		else
		{
			m_nTopButtonCupIdx = nFocus - 3;
		}
		UpdateRenderers();
	}

	public void ScrollUp()
	{
		if(m_nTopButtonCupIdx < 0)
		{
			return;
		}
		--m_nTopButtonCupIdx;
		UpdateRenderers();
	}
	
	public void ScrollDown()
	{

		++m_nTopButtonCupIdx;
		UpdateRenderers();
	}
	
	public void UpdateRenderers()
	{
		UpdateCupButtons();
		EnsureArrowCoherency();
	}
	
	private void UpdateCupButtons()
	{
		GameContext context = GameSingleton.Instance.context;
		
		for (int i=0, nMax=CupButtonArray.Length; i<nMax; ++i)
		{
			// Keys are 1-based and two digits long, so slot 0 at offset 4 reads "str_menu_cup05".
			string cupName = lwLangManager.GetInstance().GetString("str_menu_cup"+string.Format("{0:00}", i+m_nTopButtonCupIdx+1));
				
			CupButtonArray[i].spriteText.Text = cupName;
			m_StarTextArray[i].Text = context.GetStarCountCup(i+m_nTopButtonCupIdx) + " / " + context.GetTotalStarCountCup(i+m_nTopButtonCupIdx);
            float fTextWidth = CupButtonArray[i].spriteText.GetWidth(cupName);
            float fStarTextWidth = m_StarTextArray[i].GetWidth(m_StarTextArray[i].Text);

			// The lock and dollar icons sit 0.1 to the left of the measured name width, and the
			// star icon sits 60% of the star text's width to the left.
			LockArray[i].transform.localPosition = new Vector3(-fTextWidth - 0.1f, -0.05f, 0.0f);
			DollarArray[i].transform.localPosition = new Vector3(-fTextWidth - 0.1f, 0.1f, 0.0f);
            m_StarSpriteArray[i].transform.localPosition = new Vector3(-fStarTextWidth * 0.6f, -0.01f, 0.0f);

			// Cup 0 is always shown as available, which matches the check in CupButtonClicked.
			if (context.IsCupUnlockable(i + m_nTopButtonCupIdx) || (i + m_nTopButtonCupIdx == 0))
			{
				CupButtonArray[i].spriteText.Color = Color.white;
				LockArray[i].renderer.enabled = false;
                DollarArray[i].renderer.enabled = false;
                m_StarSpriteArray[i].renderer.enabled = true;
				m_StarTextArray[i].renderer.enabled = true;

            }
            else
			{
				CupButtonArray[i].spriteText.Color = new Color(0.2f,0.2f,0.2f, 1.0f);
				LockArray[i].renderer.enabled = true;
                m_StarSpriteArray[i].renderer.enabled = false;
				m_StarTextArray[i].renderer.enabled = false;
                DollarArray[i].renderer.enabled = false;

			}
		}

	}

	public void EnsureArrowCoherency()
	{
		if (m_nTopButtonCupIdx == 0)
		{
			ArrowButtonArray[0].SetControlState(UIButton.CONTROL_STATE.DISABLED);
		}
		else
		{
			ArrowButtonArray[0].SetControlState(UIButton.CONTROL_STATE.NORMAL);	
		}
		
		// The down arrow is disabled when the last cup fills the last slot; for example, 10 cups
		// and 4 slots give offset 6.
		if (m_nTopButtonCupIdx == m_nCupCount-CupButtonArray.Length)
		{
			ArrowButtonArray[1].SetControlState(UIButton.CONTROL_STATE.DISABLED);
		}
		else
		{
			ArrowButtonArray[1].SetControlState(UIButton.CONTROL_STATE.NORMAL);	
		}		
	}
	
	public void CupButtonClicked(IUIObject obj)
	{
		GameContext context = GameSingleton.Instance.context;
		UIButton btn = (UIButton)obj;
		int cupIdx = m_nTopButtonCupIdx + (int)btn.data;
	
		// The confirm sound plays on every click, even when the cup does not open.
		GameSingleton.Instance.context.PlayOneShotSFX(SFX.Validate);
		if (context.IsCupUnlockable(cupIdx) || cupIdx == 0)
		{
			m_TopBar.SetupCup(cupIdx);
			m_TopBar.SetVisible(true);
		}
	}
}
