/*
 * Shows a modal prompt in one reusable popup. Each Confirm or Cant coroutine sets the notice text,
 * resets the answer flag, moves the popup onto the GUI layer, hides the buttons that prompt does
 * not offer, and then waits until a button callback sets m_bResponded. Callers yield on the
 * coroutine and read m_bResponse afterwards: Buy answers true, while Cancel and Ok share one
 * callback that answers false. Start sizes the Buy, Ok and Cancel buttons to one common width and
 * places their side decorations, and Update copies each button's hover or press state onto its
 * "ScrollLeft" companion.
 */
using UnityEngine;
using System.Collections;

public class BuyPopup : MonoBehaviour {
	#region Public Variables
	/// <summary>
	/// Notice
	/// </summary> 
	public SpriteText m_Notice;
	public UIButton m_Buy;
	public UIButton m_Cancel;
	public UIButton m_Ok;
	public GUI9Box m_Box;
	public UIButton m_Blocker;
	public float m_fXMargin = 15.0f;
	public float m_fYMargin = 15.0f;
	/// <summary>
	/// Start and PlaceTextButton read these in a fixed order: 0 is Ok, 1 is Buy and 2 is Cancel.
	/// Each entry needs a child named "ScrollLeft" that carries a UIButton.
	/// </summary>
	public SpriteText[] m_textButton;
	#endregion

	#region State and Constants
	/// <summary>
	/// Only SetEnabled changes this flag, so it follows the layer switch rather than whether the
	/// object is active.
	/// </summary>
	private bool m_bIsPopupOpened = false;
	/// <summary>
	/// Scaling rates per second and scale limits, read by CareerScroller's button scaling.
	/// </summary>
	public const float m_fScaleUpSpeed = 4.0f;
	public const float m_fScaleDownSpeed = 6.0f;
	public const float m_fScaleUpVal = 1.2f;
	public const float m_fScaleDownVal = 0.8f;
	#endregion
	/// <summary>
	/// m_bResponded ends the wait loop of the open prompt, and m_bResponse then holds the answer,
	/// which is true only after Buy.
	/// </summary>
	public bool m_bResponded = false;
	public bool m_bResponse = false;
    /// <summary>
    /// The widest measured button label plus 20%, applied to all three buttons.
    /// </summary>
    private float m_fBiggerText;

	private UIButton m_okScroll;
	private UIButton m_buyScroll;
	private UIButton m_cancelScroll;

	/// <summary>
	/// The starting local positions of the three m_textButton entries, captured in Start before any
	/// relayout.
	/// </summary>
	private Vector3 v3OkPos;
	private Vector3 v3BuyPos;
	private Vector3 v3CancelPos;

	public bool IsPopupOpened
	{
		get { return m_bIsPopupOpened; }
	}

	#region UnityAPI
	void Awake ()
	{
		// Ok uses the Cancel callback, so closing an information prompt counts as a negative
		// answer.
		m_Buy.SetValueChangedDelegate(Buy);
        m_Cancel.SetValueChangedDelegate(Cancel);
        m_Ok.SetValueChangedDelegate(Cancel);

		// The popup starts hidden, but the component stays active so Update and the prompt
		// coroutines keep running.
		SetEnabled(false);
	}

	// Use this for initialization
	void Start () {
		m_Buy.transform.localPosition = new Vector3(m_Box.m_fWidth * 0.5f, -(m_Box.m_fHeight * 0.5f), -1.0f);
        m_Cancel.transform.localPosition = new Vector3(-(m_Box.m_fWidth * 0.5f), -(m_Box.m_fHeight * 0.5f), -1.0f);
        m_Ok.transform.localPosition = new Vector3(m_Ok.transform.localPosition.x, -(m_Box.m_fHeight * 0.5f), m_Ok.transform.localPosition.z);

		// These positions must be captured before ButtonPopUpManager runs, because its
		// PlaceTextButton call reads them.
		v3OkPos = m_textButton[0].transform.localPosition;
		v3BuyPos = m_textButton[1].transform.localPosition;
		v3CancelPos = m_textButton[2].transform.localPosition;

		ButtonPopUpManager();

		// The notice sits one character height above the centre and wraps at the box width.
		m_Notice.transform.localPosition = new Vector3(0.0f, m_Buy.spriteText.characterSize, 0.0f);
		m_Notice.maxWidth = m_Box.m_fWidth;

		m_okScroll = m_textButton[0].transform.FindChild("ScrollLeft").GetComponent<UIButton>();
		m_buyScroll = m_textButton[1].transform.FindChild("ScrollLeft").GetComponent<UIButton>();
		m_cancelScroll = m_textButton[2].transform.FindChild("ScrollLeft").GetComponent<UIButton>();
	}

	/// <summary>
	/// Shows or hides the popup by moving its whole hierarchy between the GUI and Ignore Raycast
	/// layers instead of deactivating it.
	/// </summary>
	void SetEnabled(bool bEnabled)
	{
		if (bEnabled)
		{
			m_bIsPopupOpened = true;
			lwUtils.SetLayerRecursively(transform, LayerMask.NameToLayer("GUI"));
		}
		else
		{
			m_bIsPopupOpened = false;
			lwUtils.SetLayerRecursively(transform, LayerMask.NameToLayer("Ignore Raycast"));
		}
	}

	public IEnumerator ConfirmQuit()
	{
		m_Notice.Text = lwLangManager.GetInstance().GetString("str_menu_quitgame");
		m_Buy.Text = lwLangManager.GetInstance().GetString("str_menu_quit");

		m_bResponded = false;
		SetEnabled(true);
		// This must run after SetEnabled(true), which moves every child back onto GUI; in the
		// reverse order Ok would stay visible next to Buy and Cancel.
		lwUtils.SetLayerRecursively(m_Ok.transform, LayerMask.NameToLayer("Ignore Raycast"));
		
		// Resumes once per frame until Buy, Cancel or Ok fires.
		while (!m_bResponded)
		{
			yield return true;
		}
		
		SetEnabled(false);
	}

	/// <summary>
	/// Runs every frame, even while the popup is hidden, so a companion drops back to NORMAL as
	/// soon as its button leaves OVER or ACTIVE.
	/// </summary>
	void Update()
	{
		// A pressed (ACTIVE) button is highlighted only while it is on layer 8 (GUI), that is shown.
		if (m_Buy.controlState == UIButton.CONTROL_STATE.OVER || (m_Buy.controlState == UIButton.CONTROL_STATE.ACTIVE && m_Buy.gameObject.layer == 8))
		{
			m_buyScroll.SetControlState(UIButton.CONTROL_STATE.OVER);
		}
		else
		{
			m_buyScroll.SetControlState(UIButton.CONTROL_STATE.NORMAL);
		}

		if (m_Ok.controlState == UIButton.CONTROL_STATE.OVER || (m_Ok.controlState == UIButton.CONTROL_STATE.ACTIVE && m_Ok.gameObject.layer == 8))
		{
			m_okScroll.SetControlState(UIButton.CONTROL_STATE.OVER);
		}
		else
		{
			m_okScroll.SetControlState(UIButton.CONTROL_STATE.NORMAL);
		}

		if (m_Cancel.controlState == UIButton.CONTROL_STATE.OVER || (m_Cancel.controlState == UIButton.CONTROL_STATE.ACTIVE && m_Cancel.gameObject.layer == 8))
		{
			m_cancelScroll.SetControlState(UIButton.CONTROL_STATE.OVER);
		}
		else
		{
			m_cancelScroll.SetControlState(UIButton.CONTROL_STATE.NORMAL);
		}
	}

	#endregion

	#region Public Function
	/// <summary>
	/// Asks if the player want to buy something.
	/// </summary>
	public IEnumerator ConfirmBuy(int nCost)
	{
		// For example, nCost 250 gives the localized cost label followed by " $250".
		m_Notice.Text = lwLangManager.GetInstance().GetString("str_menu_cost") + " $" + nCost;
		m_Buy.Text = lwLangManager.GetInstance().GetString("str_menu_buy");

		m_bResponded = false;
		SetEnabled(true);
		lwUtils.SetLayerRecursively(m_Ok.transform, LayerMask.NameToLayer("Ignore Raycast"));

		while (!m_bResponded)
		{
			yield return true;
		}

		SetEnabled(false);
	}

	/// <summary>
	/// Can't buy something.
	/// </summary>
	public IEnumerator CantBuy(int nCost)
	{
		m_Notice.Text = lwLangManager.GetInstance().GetString("str_menu_cantbuy") + " $" + nCost;

		m_bResponded = false;
		SetEnabled(true);
		// Only Ok is left, so this prompt and the three that follow always finish with m_bResponse
		// false.
		lwUtils.SetLayerRecursively(m_Buy.transform, LayerMask.NameToLayer("Ignore Raycast"));
		lwUtils.SetLayerRecursively(m_Cancel.transform, LayerMask.NameToLayer("Ignore Raycast"));
		while (!m_bResponded)
		{
			yield return true;
		}

		SetEnabled(false);
	}

    public IEnumerator CantUnlockCup()
    {
		m_Notice.Text = lwLangManager.GetInstance().GetString("str_menu_cantunlockcup");
        
        m_bResponded = false;
        SetEnabled(true);
		lwUtils.SetLayerRecursively(m_Buy.transform, LayerMask.NameToLayer("Ignore Raycast"));
        lwUtils.SetLayerRecursively(m_Cancel.transform, LayerMask.NameToLayer("Ignore Raycast"));
        while (!m_bResponded)
        {
            yield return true;
        }

        SetEnabled(false);
    }
	
	public IEnumerator CantUnlockCar(string sCupName)
	{
		string sText = lwLangManager.GetInstance().GetString("str_menu_unlockCar");
		// The localized text holds a %CUP% placeholder, which is replaced with the cup name passed
		// in.
		m_Notice.Text = sText.Replace("%CUP%", sCupName);
		
		m_bResponded = false;
		SetEnabled(true);
		lwUtils.SetLayerRecursively(m_Buy.transform, LayerMask.NameToLayer("Ignore Raycast"));
		lwUtils.SetLayerRecursively(m_Cancel.transform, LayerMask.NameToLayer("Ignore Raycast"));
		while (!m_bResponded)
		{
			yield return true;
		}

		SetEnabled(false);
	}

	public IEnumerator CantUnlockUpgrade(int nStarCount)
	{
		string sText = lwLangManager.GetInstance().GetString("str_menu_unlockUpgrade");
		m_Notice.Text = sText.Replace("%STARCOUNT%", nStarCount.ToString());

		m_bResponded = false;
		SetEnabled(true);
		lwUtils.SetLayerRecursively(m_Buy.transform, LayerMask.NameToLayer("Ignore Raycast"));
		lwUtils.SetLayerRecursively(m_Cancel.transform, LayerMask.NameToLayer("Ignore Raycast"));
		while (!m_bResponded)
		{
			yield return true;
		}
		
		SetEnabled(false);
	}

	/// <summary>
	/// Callback to Buy the item.
	/// </summary>
	public void Buy(IUIObject obj)
	{
		m_bResponded = true;
		m_bResponse = true;
	}

	/// <summary>
	/// Callback to cancel the purchase.
	/// </summary>
	public void Cancel(IUIObject obj)
	{
		m_bResponded = true;
		m_bResponse = false;
	}
	#endregion

	public void PlaceAllMenuBar()
	{
		// Searches every UIButton in the scene and moves only those named ScrollLeft whose
		// grandparent is one of the three popup buttons under an object named BuyPopup. The
		// chained parent lookups expect at least three ancestors.
		UIButton[] responders = FindObjectsOfType(typeof(UIButton)) as UIButton[];
		
		foreach (UIButton responder in responders)
		{
			if (responder.name == "ScrollLeft" && responder.transform.parent.parent.parent.name == "BuyPopup" && responder.transform.parent.parent.name == "BuyButton")
			{
				// The Buy and Ok decorations go to their button's left edge (-width/2), and
				// Cancel's goes to its right edge (+width/2).
				responder.transform.localPosition = new Vector3(-(responder.transform.parent.parent.GetComponent<UIButton>().width * 0.5f), responder.transform.localPosition.y, responder.transform.localPosition.z);
			}
			else if (responder.name == "ScrollLeft" && responder.transform.parent.parent.parent.name == "BuyPopup" && responder.transform.parent.parent.name == "CancelButton")
			{
				responder.transform.localPosition = new Vector3(responder.transform.parent.parent.GetComponent<UIButton>().width * 0.5f, responder.transform.localPosition.y, responder.transform.localPosition.z);
			}
			else if (responder.name == "ScrollLeft" && responder.transform.parent.parent.parent.name == "BuyPopup" && responder.transform.parent.parent.name == "OkButton")
			{
				responder.transform.localPosition = new Vector3(-(responder.transform.parent.parent.GetComponent<UIButton>().width * 0.5f), responder.transform.localPosition.y, responder.transform.localPosition.z);
			}
		}
	}

	public void ButtonPopUpManager()
	{
		m_Buy.Text = lwLangManager.GetInstance().GetString("str_menu_quit");
		// The Quit label is measured first because Buy shows that label in ConfirmQuit, so the
		// shared width must fit both texts.
		float fQuitWidth = m_Buy.transform.Find("control_text").GetComponent<SpriteText>().GetWidth(m_Buy.Text);
		m_Buy.width = fQuitWidth;

		m_Buy.Text = lwLangManager.GetInstance().GetString("str_menu_buy");
		m_Buy.width = m_Buy.transform.Find("control_text").GetComponent<SpriteText>().GetWidth(m_Buy.Text);

		m_Ok.width = m_Ok.transform.Find("control_text").GetComponent<SpriteText>().GetWidth(m_Ok.Text);

		m_Cancel.Text = lwLangManager.GetInstance().GetString("str_menu_cancel");
		m_Cancel.width = m_Ok.transform.Find("control_text").GetComponent<SpriteText>().GetWidth(m_Cancel.Text);

		// The nested branches pick the largest of the four widths. For example, with quit 2.0, buy
		// 1.5, ok 1.0 and cancel 1.8, the else branch runs and keeps 2.0 because it exceeds both
		// ok and cancel; adding 20% then gives 2.4.
		if (fQuitWidth < m_Buy.width)
		{
			m_fBiggerText = m_Buy.width;
			if (m_fBiggerText > m_Ok.width)
			{
				if (m_fBiggerText < m_Cancel.width)
				{
					m_fBiggerText = m_Cancel.width;
				}
			}
			else
			{
				m_fBiggerText = m_Ok.width;
				if (m_fBiggerText < m_Cancel.width)
				{
					m_fBiggerText = m_Cancel.width;
				}
			}
		}
		else
		{
			m_fBiggerText = fQuitWidth;
			if (m_fBiggerText > m_Ok.width)
			{
				if (m_fBiggerText < m_Cancel.width)
				{
					m_fBiggerText = m_Cancel.width;
				}
			}
			else
			{
				m_fBiggerText = m_Ok.width;
				if (m_fBiggerText < m_Cancel.width)
				{
					m_fBiggerText = m_Cancel.width;
				}
			}
		}

		m_fBiggerText += m_fBiggerText * 0.2f;
		m_Buy.width = m_fBiggerText;
        // Both width and SetSize are set. Ok and Cancel take Buy's height so all three buttons
        // match.
        m_Buy.SetSize(m_fBiggerText, m_Buy.height);
		m_Ok.width = m_fBiggerText;
		m_Ok.SetSize(m_fBiggerText, m_Buy.height);
		m_Cancel.width = m_fBiggerText;
		m_Cancel.SetSize(m_fBiggerText, m_Buy.height);

		PlaceTextButton();
		PlaceAllMenuBar();
	}

	public void PlaceTextButton()
	{
		// Buy's text moves left by half the shared width and Cancel's moves right by the same
		// amount; Ok keeps its captured position.
		float fHalfWidth = m_Buy.width * 0.5f;

		m_textButton[0].transform.localPosition = new Vector3(v3OkPos.x, v3OkPos.y, v3OkPos.z);
		m_textButton[1].transform.localPosition = new Vector3(-fHalfWidth, v3BuyPos.y, v3BuyPos.z);
		m_textButton[2].transform.localPosition = new Vector3(fHalfWidth, v3CancelPos.y, v3CancelPos.z);
	}
}
