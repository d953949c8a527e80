using UnityEngine;
using System.Collections;

/// <summary>
/// The menu's bottom bar, the twin of TopBar: it slides in and out with its text bar, lays out a set
/// of buttons through its BottomBarXSlide child, and applies what the player picks in it.
/// </summary>
public class BottomBar : MonoBehaviour
{
	public BottomBarXSlide m_BottomBarXSlide;
	public TextBar m_TextBar;

	// Upgrade level buttons, [category][level - 1]
	public UIButton[][] m_AllUpgrade;

	public float m_fTransitionDuration = 0.5f;
	public float m_fZ = 200.0f;
	public float m_fHiddenY = -300.0f;
	public float m_fVisibleY = -200.0f;

	public bool m_bIsVisible = false;

	private bool m_bTransitionning = false;
	private BarMode m_Mode = BarMode.None;

	void Start()
	{
		transform.localPosition = new Vector3(0, m_fHiddenY, m_fZ);
	}

	void Update()
	{
		if(!m_bIsVisible)
			return;
		GameContext context = GameSingleton.Instance.context;
		switch(m_Mode)
		{
			case BarMode.Lang:
				m_BottomBarXSlide.ButtonBarManageLang(m_BottomBarXSlide.m_LangButtonArray, m_Mode);
				for(int i = 0; i < m_BottomBarXSlide.m_LangButtonArray.Length; ++i)
				{
					int nLang = GetLanguageIndex(m_BottomBarXSlide.m_LangButtonArray[i]);
					if(m_BottomBarXSlide.m_LangButtonArray[i].controlState == UIButton.CONTROL_STATE.ACTIVE && nLang != context.GetCurrentLanguage())
					{
						context.SetCurrentLanguage(nLang);
						context.PlayOneShotSFX(SFX.Validate);
					}
				}
				break;
		}
	}

	/// <summary>
	/// The loaded language that a "Lang" button stands for (its name ends with the code), or -1.
	/// </summary>
	int GetLanguageIndex(UIButton button)
	{
		lwLangManager langManager = lwLangManager.GetInstance();
		for(int i = 0; i < langManager.GetLanguageCount(); ++i)
		{
			if(button.name == "Lang" + lwLangManager.GetLanguageName(i))
				return i;
		}
		return -1;
	}

	/// <summary>
	/// Lays out the buttons of the mode, marks the current choice and shows the bar.
	/// </summary>
	public void Setup(BarMode mode)
	{
		m_Mode = mode;
		m_BottomBarXSlide.Setup(mode);
		if(mode == BarMode.Lang)
		{
			int nCurrent = GameSingleton.Instance.context.GetCurrentLanguage();
			foreach(UIButton button in m_BottomBarXSlide.m_LangButtonArray)
			{
				button.SetControlState(GetLanguageIndex(button) == nCurrent ? UIButton.CONTROL_STATE.ACTIVE : UIButton.CONTROL_STATE.NORMAL);
			}
		}
		SetVisible(true);
	}

	public void UpdateCarButtons()
	{
	}

	/// <summary>
	/// Turns off the colliders of the level buttons of every upgrade category but nOpened, whose
	/// nLevelCount buttons keep theirs.
	/// </summary>
	public void DisabledColliderChildren(UIButton[][] all, int nOpened, int nLevelCount)
	{
		for(int i = 0; i < all.Length; ++i)
		{
			for(int j = 0; j < nLevelCount && j < all[i].Length; ++j)
			{
				foreach(Collider c in all[i][j].GetComponentsInChildren<Collider>())
				{
					c.enabled = (i == nOpened);
				}
			}
		}
	}

	public bool isTransitionning()
	{
		return m_bTransitionning || m_TextBar.isTransitionning();
	}

	public void SetVisible(bool bVisible)
	{
		if(!m_bTransitionning && bVisible != m_bIsVisible)
		{
			StartCoroutine(YSlide(bVisible));
			m_TextBar.SetVisible(bVisible);
		}
	}

	protected IEnumerator YSlide(bool bVisible)
	{
		m_bTransitionning = true;
		if(bVisible)
			m_bIsVisible = true;

		float fTransitionRatio = 0.0f;
		float fStartY = bVisible ? m_fHiddenY : m_fVisibleY;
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
}
