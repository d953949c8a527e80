using UnityEngine;
using System.Collections;

/// <summary>
/// The menu's bottom bar, the twin of TopBar: it slides in and out with its text bar, lays out a set
/// of buttons through its BottomBarXSlide child, and applies what the player picks in it: the
/// language, the selected car's paint, stickers and upgrades, bought with the player's cash.
/// </summary>
public class BottomBar : MonoBehaviour
{
	public BottomBarXSlide m_BottomBarXSlide;
	public TextBar m_TextBar;
	public BuyPopup m_BuyPopup;
	public RootMenu m_RootMenu;

	// Upgrade level buttons, [category][level - 1]
	public UIButton[][] m_AllUpgrade;

	public float m_fTransitionDuration = 0.5f;
	public float m_fZ = 200.0f;
	public float m_fHiddenY = -300.0f;
	public float m_fVisibleY = -200.0f;

	public bool m_bIsVisible = false;

	private bool m_bTransitionning = false;
	private BarMode m_Mode = BarMode.None;
	private GameContext m_context;

	void Start()
	{
		transform.localPosition = new Vector3(0, m_fHiddenY, m_fZ);
		m_context = GameSingleton.Instance.context;

		BottomBarXSlide bar = m_BottomBarXSlide;
		foreach(UIButton button in bar.m_LangButtonArray)
			GetChildButton(button, "InvisibleButton").SetValueChangedDelegate(LangClicked);
		foreach(UIButton button in bar.m_ColorButtonArray)
			GetChildButton(button, "InvisibleButton").SetValueChangedDelegate(ColorClicked);
		foreach(UIButton button in bar.m_StickerButtonArray)
		{
			GetChildButton(button, "InvisibleButton").SetValueChangedDelegate(StickerClicked);
			GetChildButton(button, "Dollar").SetValueChangedDelegate(StickerBuyClicked);
		}
		for(int i = 0; i < bar.m_UpgradeButtonArray.Length; ++i)
		{
			bar.m_UpgradeButtonArray[i].data = i;
			bar.m_UpgradeButtonArray[i].SetValueChangedDelegate(UpgradeClicked);
			for(int nLevel = 1; nLevel <= m_AllUpgrade[i].Length; ++nLevel)
			{
				UIButton level = m_AllUpgrade[i][nLevel - 1];
				GetChildButton(level, "InvisibleButton").data = new int[] { i, nLevel };
				GetChildButton(level, "InvisibleButton").SetValueChangedDelegate(UpgradeLevelClicked);
				GetChildButton(level, "Dollar").data = new int[] { i, nLevel };
				GetChildButton(level, "Dollar").SetValueChangedDelegate(UpgradeLevelClicked);
			}
		}
	}

	void Update()
	{
		if(!m_bIsVisible)
			return;
		BottomBarXSlide bar = m_BottomBarXSlide;
		switch(m_Mode)
		{
			case BarMode.Lang:
				bar.ButtonBarManageLang(bar.m_LangButtonArray, m_Mode);
				break;
			case BarMode.Color:
				bar.ButtonBarManageColor(bar.m_ColorButtonArray, m_Mode);
				break;
			case BarMode.Sticker:
				bar.ButtonBarManageStickers(bar.m_StickerButtonArray, m_Mode, m_context.selectedCar);
				break;
			case BarMode.Upgrade:
				if(bar.m_nCurrentOpenedUpgrade != -1)
					bar.ButtonBarManageUpgrade(m_AllUpgrade[bar.m_nCurrentOpenedUpgrade], bar.m_nCurrentOpenedUpgrade, m_Mode, m_context.selectedCar);
				break;
		}
	}

	static UIButton GetChildButton(UIButton button, string sName)
	{
		return button.transform.Find(sName).GetComponent<UIButton>();
	}

	/// <summary>
	/// The index in the array of the bar button that holds the clicked child.
	/// </summary>
	static int IndexOfParent(UIButton[] buttons, IUIObject child)
	{
		Transform parent = ((UIButton)child).transform.parent;
		for(int i = 0; i < buttons.Length; ++i)
		{
			if(buttons[i].transform == parent)
				return i;
		}
		return -1;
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

	void LangClicked(IUIObject obj)
	{
		UIButton[] buttons = m_BottomBarXSlide.m_LangButtonArray;
		int nLang = GetLanguageIndex(buttons[IndexOfParent(buttons, obj)]);
		if(nLang >= 0 && nLang != m_context.GetCurrentLanguage())
		{
			m_context.SetCurrentLanguage(nLang);
			m_context.PlayOneShotSFX(SFX.Validate);
		}
	}

	void ColorClicked(IUIObject obj)
	{
		m_context.SetCarColorId(m_context.selectedCar, IndexOfParent(m_BottomBarXSlide.m_ColorButtonArray, obj));
		m_context.PlayOneShotSFX(SFX.Validate);
		UpdateCar();
	}

	void StickerClicked(IUIObject obj)
	{
		int nSticker = IndexOfParent(m_BottomBarXSlide.m_StickerButtonArray, obj);
		if(m_context.IsStickerUnlocked(m_context.selectedCar, nSticker))
		{
			m_context.ToggleEquipSticker(m_context.selectedCar, nSticker);
			m_context.PlayOneShotSFX(SFX.Validate);
			UpdateCar();
		}
	}

	void StickerBuyClicked(IUIObject obj)
	{
		int nSticker = IndexOfParent(m_BottomBarXSlide.m_StickerButtonArray, obj);
		int nCar = m_context.selectedCar;
		int nPrice = AssetHolder.get().Car_Custom.carPrices[nCar].StickerPrices[nSticker];
		if(!m_context.IsStickerUnlocked(nCar, nSticker) && !m_BuyPopup.IsPopupOpened)
			StartCoroutine(Buy(nPrice, () => m_context.UnlockSticker(nCar, nSticker)));
	}

	void UpgradeClicked(IUIObject obj)
	{
		m_BottomBarXSlide.OpenCloseUpgrade((int)((UIButton)obj).data);
		m_context.PlayOneShotSFX(SFX.Validate);
	}

	/// <summary>
	/// A level of an upgrade: equipped when bought (and taken off when it is the one on the car),
	/// bought when the player has the stars and the cash.
	/// </summary>
	void UpgradeLevelClicked(IUIObject obj)
	{
		int[] upgrade = (int[])((UIButton)obj).data;
		int nCar = m_context.selectedCar;
		int nUpgrade = upgrade[0];
		int nLevel = upgrade[1];
		if(m_BuyPopup.IsPopupOpened)
			return;
		if(m_context.IsUpgradeUnlocked(nCar, nUpgrade, nLevel) == 1)
		{
			m_context.EquipUpgrade(nCar, nUpgrade, m_context.UpgradeEquiped(nCar, nUpgrade) == nLevel ? 0 : nLevel);
			m_context.PlayOneShotSFX(SFX.Validate);
			UpdateCar();
		}
		else if(!m_context.IsUpgradeUnlockable(nCar, nUpgrade, nLevel))
		{
			StartCoroutine(m_BuyPopup.CantUnlockUpgrade(m_context.GetStarCountForUpgradeUnlockable(nCar, nUpgrade, nLevel)));
		}
		else
		{
			int nPrice = AssetHolder.get().Car_Custom.carPrices[nCar].UpgradePrices[nUpgrade][nLevel - 1];
			StartCoroutine(Buy(nPrice, () => {
				m_context.UnlockUpgrade(nCar, nUpgrade, nLevel);
				m_context.EquipUpgrade(nCar, nUpgrade, nLevel);
			}));
		}
	}

	/// <summary>
	/// Asks to buy for nPrice; on yes, buys. With too little cash, says so instead.
	/// </summary>
	IEnumerator Buy(int nPrice, System.Action buy)
	{
		if(nPrice > m_context.GetPlayerCash())
		{
			yield return StartCoroutine(m_BuyPopup.CantBuy(nPrice));
			yield break;
		}
		yield return StartCoroutine(m_BuyPopup.ConfirmBuy(nPrice));
		if(m_BuyPopup.m_bResponse)
		{
			buy();
			m_context.PlayOneShotSFX(SFX.Cash);
			UpdateCar();
			yield return StartCoroutine(m_RootMenu.m_MoneyBar.Show());
		}
	}

	/// <summary>
	/// Shows the change on the selected menu car and on the bar's buttons.
	/// </summary>
	void UpdateCar()
	{
		GameObject car = m_RootMenu.m_PlayerCars[m_context.selectedCar];
		car.GetComponent<lwCar_Custom>().UpdateCustom();
		car.GetComponent<lwCar_Upgrades>().UpdateUpgrades();
		UpdateCarButtons();
	}

	/// <summary>
	/// Lays out the buttons of the mode, marks the selected car's choices and shows the bar.
	/// </summary>
	public void Setup(BarMode mode)
	{
		m_Mode = mode;
		m_BottomBarXSlide.Setup(mode);
		if(mode == BarMode.Upgrade)
			DisabledColliderChildren(m_AllUpgrade, m_BottomBarXSlide.m_nCurrentOpenedUpgrade, GameContext.LEVEL_COUNT - 1);
		UpdateCarButtons();
		SetVisible(true);
	}

	/// <summary>
	/// The state of every button for the selected car: the current language and colour, stickers
	/// locked, owned or on the car, upgrade levels out of reach, owned or on the car.
	/// </summary>
	public void UpdateCarButtons()
	{
		if(m_context == null)
			return;
		BottomBarXSlide bar = m_BottomBarXSlide;
		int nCar = m_context.selectedCar;
		foreach(UIButton button in bar.m_LangButtonArray)
			SetSelected(button, GetLanguageIndex(button) == m_context.GetCurrentLanguage());
		for(int i = 0; i < bar.m_ColorButtonArray.Length; ++i)
			SetSelected(bar.m_ColorButtonArray[i], i == m_context.GetCarColorId(nCar));
		for(int i = 0; i < bar.m_StickerButtonArray.Length; ++i)
		{
			if(m_context.IsStickerUnlocked(nCar, i))
				SetSelected(bar.m_StickerButtonArray[i], i == m_context.GetEquipedSticker(nCar));
			else
				bar.m_StickerButtonArray[i].SetControlState(UIButton.CONTROL_STATE.DISABLED);
		}
		for(int nUpgrade = 0; nUpgrade < m_AllUpgrade.Length; ++nUpgrade)
		{
			for(int nLevel = 1; nLevel <= m_AllUpgrade[nUpgrade].Length; ++nLevel)
			{
				UIButton level = m_AllUpgrade[nUpgrade][nLevel - 1];
				if(m_context.IsUpgradeUnlocked(nCar, nUpgrade, nLevel) == 1)
					SetSelected(level, nLevel == m_context.UpgradeEquiped(nCar, nUpgrade));
				else if(m_context.IsUpgradeUnlockable(nCar, nUpgrade, nLevel))
					level.SetControlState(UIButton.CONTROL_STATE.NORMAL);
				else
					level.SetControlState(UIButton.CONTROL_STATE.DISABLED);
			}
		}
	}

	static void SetSelected(UIButton button, bool bSelected)
	{
		button.SetControlState(bSelected ? UIButton.CONTROL_STATE.ACTIVE : UIButton.CONTROL_STATE.NORMAL);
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
