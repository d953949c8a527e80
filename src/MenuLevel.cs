using UnityEngine;

/// <summary>
/// What the scene file of the "menu" level holds, in its plainest form: the carousel of the six
/// panels (0 title, 1 solo, 2 career, 3 garage, 4 options, 5 multi) with the buttons named as
/// Menu.InitDelegate switches on, the top and bottom bars, the buy popup, the money and star bars,
/// the fader, the bumper and the turntable where the menu cars stand.
/// </summary>
public static class MenuLevel
{
	const float BUTTON_WIDTH = 100.0f;

	public static void Build()
	{
		BootLevels.AddCamera();

		// RootMenu first: its Start fills m_PlayerCars, which Stats_Sliders reads in its own Start.
		GameObject root = new GameObject("RootMenu");
		RootMenu rootMenu = root.AddComponent<RootMenu>();

		rootMenu.m_TopBar = BuildTopBar();
		rootMenu.m_BottomBar = BuildBottomBar();
		rootMenu.m_BuyPopup = BuildPopup();
		rootMenu.m_MenuArray = BuildPanels(rootMenu);
		BuildScenery(rootMenu);

		rootMenu.m_MoneyBar = new GameObject("MoneyBar").AddComponent<MoneyBar>();
		rootMenu.m_MoneyBar.m_Text = AddText(rootMenu.m_MoneyBar.gameObject, "Text", null);
		rootMenu.m_StarBar = new GameObject("StarBar").AddComponent<StarBar>();
		rootMenu.m_StarBar.m_Text = AddText(rootMenu.m_StarBar.gameObject, "Text", null);
		rootMenu.m_PlayerTitleBar = new GameObject("PlayerTitleBar").AddComponent<PlayerTitleBar>();

		rootMenu.m_Fader = new GameObject("Fader").AddComponent<PackedSprite>();
		rootMenu.m_DraggingBG = new GameObject("DragArea").AddComponent<UIButton>();
	}

	/// <summary>
	/// The six panels under the root, each with its buttons (name, then the id of its label: null
	/// for a label the code writes, "" for no label).
	/// </summary>
	static Menu[] BuildPanels(RootMenu rootMenu)
	{
		GameObject root = rootMenu.gameObject;
		Menu title = AddMenu(root, "MenuTitle",
			"Solo", "str_menu_solo", "Garage", "str_menu_garage", "Options", "str_menu_options", "Quit", "str_menu_quit");
		Menu solo = AddMenu(root, "MenuSolo",
			"Career", "str_menu_career", "FreeRun", "str_menu_freerun", "Multi", "str_menu_multi", "BackTitle", "str_menu_back");
		Menu career = AddMenu(root, "MenuCareer",
			"ScrollUp", "", "ScrollDown", "", "Cup-1", null, "Cup-2", null, "Cup-3", null, "BackSolo", "str_menu_back");
		Menu garage = AddMenu(root, "MenuGarage",
			"Cars", null, "CarLeft", "", "CarRight", "", "Paintings", "str_menu_paint", "Stickers", "str_menu_stick",
			"Upgrades", "str_menu_upgr", "BackTitle", "str_menu_back");
		Menu options = AddMenu(root, "MenuOptions",
			"BGM-Volume", "str_menu_music", "SFX-Volume", "str_menu_sfx", "CameraMod", null, "Languages", "str_menu_lang",
			"Credits", "str_menu_credits", "BackTitle", "str_menu_back");
		Menu multi = AddMenu(root, "MenuMulti",
			"Host", "str_menu_host", "Join", "str_menu_join", "BackSolo", "str_menu_back");

		BuildCareer(career, rootMenu.m_BuyPopup);
		BuildGarage(garage, rootMenu);

		// The camera mode has no code wiring: its button calls RootMenu.ChangeStateCameraMod itself,
		// and RootMenu writes the mode on it.
		rootMenu.m_TitleButton = FindButton(options, "CameraMod");
		rootMenu.m_TitleButton.scriptWithMethodToInvoke = rootMenu;
		rootMenu.m_TitleButton.methodToInvoke = "ChangeStateCameraMod";
		options.m_SliderArray = new UISlider[] { AddSlider(options.gameObject, "slider_bgm"), AddSlider(options.gameObject, "slider_sfx") };

		CreditsScroller credits = options.gameObject.AddComponent<CreditsScroller>();
		credits.creditsText = AddText(options.gameObject, "CreditsText", null);
		credits.copyrightsText = AddText(credits.creditsText.gameObject, "CopyrightsText", null);
		credits.creditsText.characterSize = 24.0f;
		credits.copyrightsText.characterSize = 16.0f;

		return new Menu[] { title, solo, career, garage, options, multi };
	}

	/// <summary>
	/// The cup list: three cup buttons under the scroll arrows, each with its lock and dollar icons
	/// and its star icon whose label counts the stars won. The star icons fade with the panel.
	/// </summary>
	static void BuildCareer(Menu career, BuyPopup buyPopup)
	{
		CareerScroller scroller = career.gameObject.AddComponent<CareerScroller>();
		scroller.m_BuyPopup = buyPopup;
		scroller.ArrowButtonArray = new UIButton[] { FindButton(career, "ScrollUp"), FindButton(career, "ScrollDown") };
		scroller.CupButtonArray = new UIButton[3];
		scroller.LockArray = new PackedSprite[3];
		scroller.DollarArray = new PackedSprite[3];
		scroller.m_StarSpriteArray = new PackedSprite[3];
		scroller.m_StarTextArray = new SpriteText[3];
		for(int i = 0; i < 3; ++i)
		{
			UIButton cup = FindButton(career, "Cup-" + (i + 1));
			scroller.CupButtonArray[i] = cup;
			scroller.LockArray[i] = AddSprite(cup.gameObject, "Lock");
			scroller.DollarArray[i] = AddSprite(cup.gameObject, "Dollar");
			scroller.m_StarSpriteArray[i] = AddSprite(cup.gameObject, "Star");
			scroller.m_StarTextArray[i] = AddText(scroller.m_StarSpriteArray[i].gameObject, "control_text", null);
		}
		career.m_SpriteArray = scroller.m_StarSpriteArray;
	}

	/// <summary>
	/// The car browser and its stats: the car name on "Cars", the arrows, and the three stat
	/// sliders that the panel lays out with it.
	/// </summary>
	static void BuildGarage(Menu garage, RootMenu rootMenu)
	{
		CarScroller scroller = garage.gameObject.AddComponent<CarScroller>();
		scroller.m_RootMenu = rootMenu;
		scroller.m_BottomBar = rootMenu.m_BottomBar;
		scroller.m_CarsButton = FindButton(garage, "Cars").spriteText;
		scroller.m_LeftButton = FindButton(garage, "CarLeft");
		scroller.m_RightButton = FindButton(garage, "CarRight");
		scroller.m_DisabledBtnOnLock = new UIButton[] { FindButton(garage, "Paintings"), FindButton(garage, "Stickers"), FindButton(garage, "Upgrades") };

		// The bottom bar buys through the popup and shows the choice on the root menu's car.
		rootMenu.m_BottomBar.m_BuyPopup = rootMenu.m_BuyPopup;
		rootMenu.m_BottomBar.m_RootMenu = rootMenu;

		Stats_Sliders stats = garage.gameObject.AddComponent<Stats_Sliders>();
		stats.m_RootMenu = rootMenu;
		stats.m_AccelerationSlider = AddSlider(garage.gameObject, "Acceleration");
		stats.m_HandlingSlider = AddSlider(garage.gameObject, "Handling");
		stats.m_TurboSlider = AddSlider(garage.gameObject, "Turbo");
		garage.m_SliderArray = new UISlider[] { stats.m_AccelerationSlider, stats.m_HandlingSlider, stats.m_TurboSlider };
	}

	/// <summary>
	/// The scenery that turns (drag or auto-rotation), the socle that turns with the panels, the
	/// car location on it with the 3D button of the car and its price, and the bumper.
	/// </summary>
	static void BuildScenery(RootMenu rootMenu)
	{
		GameObject scenery = new GameObject("Scenery");
		rootMenu.m_ExtraRot = scenery.transform;
		rootMenu.m_Socle = BootLevels.AddChild(scenery, "Socle").transform;
		GameObject location = BootLevels.AddChild(rootMenu.m_Socle.gameObject, "CarLocation");
		rootMenu.m_CarLocation = location.transform;

		// A tap on the car opens the garage, or buys the car there: no code wiring, as for the
		// camera mode.
		GameObject carButton = BootLevels.AddChild(location, "CarButton");
		rootMenu.m_CarButton = carButton.AddComponent<UIButton3D>();
		rootMenu.m_CarButton.scriptWithMethodToInvoke = rootMenu;
		rootMenu.m_CarButton.methodToInvoke = "CarClicked";
		rootMenu.m_CarLock = AddSprite(carButton, "CarLock");
		rootMenu.m_CarDollar = AddSprite(carButton, "CarDollar");
		rootMenu.m_CarDollarOver = AddSprite(carButton, "CarDollarOver");
		rootMenu.m_CarDollarPrice = AddText(carButton, "CarPrice", null);

		rootMenu.m_Bumper = new GameObject("Bumper").transform;
	}

	/// <summary>
	/// The two screen-edge placements of a sliding bar, each with its background and its arrow.
	/// </summary>
	static void AddSlideArrows(GameObject bar, out EZScreenPlacement left, out EZScreenPlacement right,
		out UIButton bgLeft, out UIButton bgRight, out UIButton arrowLeft, out UIButton arrowRight)
	{
		left = AddPlacement(bar, "LeftPlacement", -Camera2D.s_Width);
		right = AddPlacement(bar, "RightPlacement", Camera2D.s_Width);
		bgLeft = AddButton(left.gameObject, "BGLeft", "");
		bgRight = AddButton(right.gameObject, "BGRight", "");
		arrowLeft = AddButton(left.gameObject, "ArrowLeft", "");
		arrowRight = AddButton(right.gameObject, "ArrowRight", "");
		bgLeft.width = bgRight.width = 40.0f;
	}

	/// <summary>
	/// The bar of races: one race button per track in track order, parked under the hidden root
	/// until a setup puts them in the slots of the slide.
	/// </summary>
	static TopBar BuildTopBar()
	{
		GameObject bar = new GameObject("TopBar");
		TopBar topBar = bar.AddComponent<TopBar>();
		topBar.m_TextBar = AddTextBar(bar);

		GameObject slide = BootLevels.AddChild(bar, "TopBarXSlide");
		TopBarXSlide xSlide = slide.AddComponent<TopBarXSlide>();
		topBar.m_TopBarXSlide = xSlide;
		AddSlideArrows(bar, out xSlide.m_LeftPlacement, out xSlide.m_RightPlacement, out xSlide.m_BGTopBarLeft,
			out xSlide.m_BGTopBarRight, out xSlide.m_LeftButton, out xSlide.m_RightButton);
		xSlide.m_HiddenRaceRoot = BootLevels.AddChild(bar, "HiddenRaceRoot").transform;

		int nTrackCount = ((AssetHolder)Resources.Load("AssetHolder", typeof(AssetHolder))).GetTrackCount();
		xSlide.m_RaceSlotArray = new Transform[nTrackCount];
		xSlide.m_RaceButtonArray = new RaceButton[nTrackCount];
		topBar.m_RaceButtonArray = new UIButton[nTrackCount];
		topBar.m_RaceLockArray = new PackedSprite[nTrackCount];
		for(int i = 0; i < nTrackCount; ++i)
		{
			xSlide.m_RaceSlotArray[i] = BootLevels.AddChild(slide, "RaceSlot" + i).transform;
			xSlide.m_RaceSlotArray[i].localPosition = new Vector3(i * 200.0f, 0.0f, 0.0f);

			UIButton button = AddButton(xSlide.m_HiddenRaceRoot.gameObject, "Race" + i, "");
			button.width = 180.0f;
			RaceButton race = button.gameObject.AddComponent<RaceButton>();
			race.m_Button = button;
			AddButton(button.gameObject, "InvisibleButton", "");
			BootLevels.AddChild(button.gameObject, "ItemSelected").active = false;
			AddSprite(button.gameObject, "Go");
			race.m_StarArray = new PackedSprite[] { AddSprite(button.gameObject, "Star1"), AddSprite(button.gameObject, "Star2"), AddSprite(button.gameObject, "Star3") };
			xSlide.m_RaceButtonArray[i] = race;
			topBar.m_RaceButtonArray[i] = button;
			topBar.m_RaceLockArray[i] = AddSprite(button.gameObject, "Lock");
			topBar.m_RaceLockArray[i].renderer.enabled = false;
		}
		return topBar;
	}

	/// <summary>
	/// The bar of choices under the car: its text bar, the header and item texts, and the four
	/// button sets (colours, stickers, upgrades with their three levels, languages), parked under
	/// the hidden root until Setup puts one set in the slots.
	/// </summary>
	static BottomBar BuildBottomBar()
	{
		GameObject bar = new GameObject("BottomBar");
		BottomBar bottomBar = bar.AddComponent<BottomBar>();
		bottomBar.m_TextBar = AddTextBar(bar);
		AddSprite(bottomBar.m_TextBar.gameObject, "Background").tag = "BarBottom";

		GameObject slide = BootLevels.AddChild(bar, "BottomBarXSlide");
		BottomBarXSlide xSlide = slide.AddComponent<BottomBarXSlide>();
		bottomBar.m_BottomBarXSlide = xSlide;
		AddSlideArrows(bar, out xSlide.m_LeftPlacement, out xSlide.m_RightPlacement, out xSlide.m_BGTopBarLeft,
			out xSlide.m_BGTopBarRight, out xSlide.m_LeftButton, out xSlide.m_RightButton);

		xSlide.m_TextDefil = AddText(bar, "TextDefil", "str_none");
		xSlide.m_TextItemSelected = AddText(bar, "TextItemSelected", "str_none");
		xSlide.m_TextUpgradeVersionSelected = AddText(bar, "TextUpgradeVersion", null);
		xSlide.m_psZoneText = AddSprite(bar, "ZoneText");
		xSlide.m_psZoneText.width = 200.0f;
		xSlide.m_psDelimiter = AddSprite(bar, "Delimiter");
		xSlide.m_TurboHider = BootLevels.AddChild(slide, "TurboHider").transform;
		GameObject hidden = BootLevels.AddChild(bar, "HiddenRoot");
		hidden.transform.localPosition = new Vector3(0.0f, -1000.0f, 0.0f);
		xSlide.m_HiddenRoot = hidden.transform;

		string[] asColors = { "Red", "Blue", "Yellow", "Green", "White", "Black" };
		xSlide.m_SlotArray = new Transform[asColors.Length];
		for(int i = 0; i < xSlide.m_SlotArray.Length; ++i)
		{
			xSlide.m_SlotArray[i] = BootLevels.AddChild(slide, "Slot" + i).transform;
			xSlide.m_SlotArray[i].localPosition = new Vector3(i * 120.0f, 0.0f, 0.0f);
		}

		xSlide.m_ColorButtonArray = new UIButton[asColors.Length];
		for(int i = 0; i < asColors.Length; ++i)
			xSlide.m_ColorButtonArray[i] = AddBarButton(hidden, "Color" + asColors[i], false);

		string[] asStickers = { "Flames", "Stripes", "Stars", "Tribal", "Checker" };
		xSlide.m_StickerButtonArray = new UIButton[asStickers.Length];
		for(int i = 0; i < asStickers.Length; ++i)
			xSlide.m_StickerButtonArray[i] = AddBarButton(hidden, "Sticker" + asStickers[i], true);

		string[] asUpgrades = { "BullBar", "Rims", "Spoiler", "Turbo" };
		xSlide.m_UpgradeButtonArray = new UIButton[asUpgrades.Length];
		bottomBar.m_AllUpgrade = new UIButton[asUpgrades.Length][];
		for(int i = 0; i < asUpgrades.Length; ++i)
		{
			xSlide.m_UpgradeButtonArray[i] = AddBarButton(hidden, "Upgr" + asUpgrades[i], false);
			bottomBar.m_AllUpgrade[i] = new UIButton[GameContext.LEVEL_COUNT - 1];
			for(int j = 0; j < bottomBar.m_AllUpgrade[i].Length; ++j)
				bottomBar.m_AllUpgrade[i][j] = AddBarButton(xSlide.m_UpgradeButtonArray[i].gameObject, "Level" + (j + 1), true);
		}

		string[] asLangs = { "EN", "FR", "SP", "GE", "IT" };
		xSlide.m_LangButtonArray = new UIButton[asLangs.Length];
		for(int i = 0; i < asLangs.Length; ++i)
			xSlide.m_LangButtonArray[i] = AddBarButton(hidden, "Lang" + asLangs[i], false);
		return bottomBar;
	}

	/// <summary>
	/// The modal popup on the GUI layer: the notice in a nine-part box, and the Buy, Cancel and Ok
	/// buttons whose labels carry the ScrollLeft decoration.
	/// </summary>
	static BuyPopup BuildPopup()
	{
		GameObject popup = new GameObject("BuyPopup");
		popup.layer = LayerMask.NameToLayer("GUI");
		BuyPopup buyPopup = popup.AddComponent<BuyPopup>();
		buyPopup.m_Blocker = AddButton(popup, "Blocker", "");
		buyPopup.m_Notice = AddText(popup, "Notice", null);
		buyPopup.m_Buy = AddPopupButton(popup, "BuyButton", null);
		buyPopup.m_Cancel = AddPopupButton(popup, "CancelButton", "str_menu_cancel");
		buyPopup.m_Ok = AddPopupButton(popup, "OkButton", "str_menu_ok");
		buyPopup.m_textButton = new SpriteText[] { buyPopup.m_Ok.spriteText, buyPopup.m_Buy.spriteText, buyPopup.m_Cancel.spriteText };

		GameObject box = BootLevels.AddChild(popup, "GUI9Box");
		buyPopup.m_Box = box.AddComponent<GUI9Box>();
		buyPopup.m_Box.m_nineparts = new PackedSprite[9];
		for(int i = 0; i < 9; ++i)
			buyPopup.m_Box.m_nineparts[i] = AddSprite(box, "Part" + i);
		return buyPopup;
	}

	static UIButton AddPopupButton(GameObject popup, string sName, string sTextID)
	{
		UIButton button = AddButton(popup, sName, sTextID);
		AddButton(button.spriteText.gameObject, "ScrollLeft", "");
		return button;
	}

	static Menu AddMenu(GameObject root, string sName, params string[] asButtonAndTextID)
	{
		GameObject panel = BootLevels.AddChild(root, sName);
		Menu menu = panel.AddComponent<Menu>();
		menu.m_ButtonArray = new UIButton[asButtonAndTextID.Length / 2];
		for(int i = 0; i < menu.m_ButtonArray.Length; ++i)
			menu.m_ButtonArray[i] = AddButton(panel, asButtonAndTextID[2 * i], asButtonAndTextID[2 * i + 1]);
		menu.m_SliderArray = new UISlider[0];
		menu.m_SpriteArray = new PackedSprite[0];
		return menu;
	}

	static UIButton FindButton(Menu menu, string sName)
	{
		foreach(UIButton button in menu.m_ButtonArray)
		{
			if(button.name == sName)
				return button;
		}
		return null;
	}

	/// <summary>
	/// A button with its "control_text" label: translated when sTextID is an id, written by the
	/// code when null, none when empty.
	/// </summary>
	static UIButton AddButton(GameObject parent, string sName, string sTextID)
	{
		UIButton button = BootLevels.AddChild(parent, sName).AddComponent<UIButton>();
		button.width = BUTTON_WIDTH;
		if(sTextID != "")
			AddText(button.gameObject, "control_text", sTextID);
		return button;
	}

	/// <summary>
	/// A button of the bottom bar: its hit area "InvisibleButton", its highlight "ItemSelected" and,
	/// for what is bought, its price button "Dollar" held with the lock by a LockDollar.
	/// </summary>
	static UIButton AddBarButton(GameObject parent, string sName, bool bDollar)
	{
		UIButton button = AddButton(parent, sName, "");
		AddButton(button.gameObject, "InvisibleButton", "");
		BootLevels.AddChild(button.gameObject, "ItemSelected").active = false;
		if(bDollar)
		{
			LockDollar lockDollar = button.gameObject.AddComponent<LockDollar>();
			lockDollar.m_Dollar = AddButton(button.gameObject, "Dollar", "");
			lockDollar.m_spTextDollar = AddText(lockDollar.m_Dollar.gameObject, "Price", null);
			lockDollar.m_Lock = AddSprite(button.gameObject, "Lock");
		}
		return button;
	}

	static SpriteText AddText(GameObject parent, string sName, string sTextID)
	{
		GameObject go = BootLevels.AddChild(parent, sName);
		SpriteText text = go.AddComponent<SpriteText>();
		if(sTextID != null)
			go.AddComponent<TranslationScript>().TextID = sTextID;
		return text;
	}

	static PackedSprite AddSprite(GameObject parent, string sName)
	{
		return BootLevels.AddChild(parent, sName).AddComponent<PackedSprite>();
	}

	static UISlider AddSlider(GameObject parent, string sName)
	{
		return BootLevels.AddChild(parent, sName).AddComponent<UISlider>();
	}

	static EZScreenPlacement AddPlacement(GameObject parent, string sName, float fX)
	{
		EZScreenPlacement placement = BootLevels.AddChild(parent, sName).AddComponent<EZScreenPlacement>();
		placement.transform.localPosition = new Vector3(fX, 0.0f, 0.0f);
		return placement;
	}

	static TextBar AddTextBar(GameObject parent)
	{
		TextBar textBar = BootLevels.AddChild(parent, "TextBar").AddComponent<TextBar>();
		textBar.m_TextLine = BootLevels.AddChild(textBar.gameObject, "TextLine").AddComponent<TextLine>();
		return textBar;
	}
}
