/*
 * Exercises the garage panel of the menu level: browsing cars and their stat sliders, buying a
 * car, sticker or upgrade through BuyPopup, painting, putting items on and taking them off, and
 * refusals for too little cash or too few stars. Tests change cash, stars or unlocks directly on
 * the GameContext, tap controls by path, and read the shown texts, button states and the menu
 * car's components. A second EnterGarage restarts the game on the same data folder, so the checks
 * after it see only what the save kept.
 */
using UnityEngine;
using Xunit;

public class GarageTests
{
	/// <summary>
	/// Boots to the menu and turns to the garage.
	/// </summary>
	static void EnterGarage(GameRunner game)
	{
		game.Start();
		game.RunUntilLevel("menu");
		game.Seconds(2);
		game.Tap("Garage");
		game.Seconds(1.5f);
	}

	/// <summary>
	/// Opens a bar of the garage (Paintings, Stickers, Upgrades).
	/// </summary>
	static void OpenBar(GameRunner game, string sName)
	{
		game.Tap(sName);
		game.Seconds(1);
	}

	static GameContext Context
	{
		get { return GameSingleton.Instance.context; }
	}

	static GameObject MenuCar(int nCar)
	{
		// Index 0 is the car shown first (Roadster) and 1 the one CarRight turns to (Muscle). That
		// matches the car index IsCarUnlocked takes below.
		return GameObject.Find("RootMenu").GetComponent<RootMenu>().m_PlayerCars[nCar];
	}

	static UIButton Button(GameRunner game, string sName)
	{
		return game.Find(sName).GetComponent<UIButton>();
	}

	static float Slider(GameRunner game, string sName)
	{
		// Sliders are compared between cars or against loose bounds, never against exact figures.
		return game.Find("MenuGarage/" + sName).GetComponent<UISlider>().Value;
	}

	[Fact]
	public void BrowseShowsEachCarWithItsPriceAndStats()
	{
		using(GameRunner game = new GameRunner())
		{
			EnterGarage(game);
			Assert.Contains("Roadster", game.Texts());
			// The starting car shows no price, and the next car's $4000 appears only once it is in
			// view.
			Assert.DoesNotContain("$4000", game.Texts());
			float fTurbo = Slider(game, "Turbo");

			game.Tap("CarRight");
			game.Seconds(2);
			Assert.Contains("Muscle", game.Texts());
			Assert.Contains("$4000", game.Texts());
			Assert.Contains("Buy this car", game.Texts());
			Assert.True(Slider(game, "Turbo") > fTurbo);
			// Only the car in view has its model active.
			Assert.True(MenuCar(1).active);
			Assert.False(MenuCar(0).active);

			game.Tap("CarLeft");
			game.Seconds(1);
			Assert.Contains("Roadster", game.Texts());
			Assert.DoesNotContain("Buy this car", game.Texts());
			Assert.True(game.Find("BottomBar/TextBar/Background").renderer.enabled);
			// A second CarLeft from Roadster reaches Prototype, so the carousel wraps round.
			game.Tap("CarLeft");
			game.Seconds(2);
			Assert.Contains("Prototype", game.Texts());
			Assert.Contains("$25000", game.Texts());
			Assert.True(Slider(game, "Acceleration") > 0.8f);
			Assert.True(Slider(game, "Handling") < 0.25f);
			Assert.Empty(EngineHost.Exceptions);
		}
	}

	[Fact]
	public void BuyACarOnceUnlockableAndKeepItAfterARestart()
	{
		using(GameRunner game = new GameRunner())
		{
			EnterGarage(game);
			game.Tap("CarRight");
			game.Seconds(1);
			// With no stars, the car button explains the unlock rule instead of offering a
			// purchase.
			game.Tap("CarButton");
			Assert.Contains("Win a star in every race of Rookie Cup to unlock this car", game.Texts());
			game.Tap("BuyPopup/OkButton");

			// The 3000 added to the starting 1000 (see AnUpgradeLevelNeedsItsStars) pays exactly
			// the $4000, so $0 is expected afterwards.
			Context.SetPlayerStarCount(3);
			Context.ModifyCash(3000);
			game.Tap("CarButton");
			Assert.Contains("Cost $4000", game.Texts());
			game.Tap("BuyPopup/BuyButton");
			game.Seconds(3);
			Assert.Contains("$0", game.Texts());
			Assert.DoesNotContain("$4000", game.Texts());
			// Right after buying, only the wireframe flag is off. After the restart the car has no
			// WireFrame component at all.
			Assert.False(MenuCar(1).GetComponent<WireFrame>().m_bWireFrame);
			Assert.True(MenuCar(1).renderer.enabled);
			// Paintings taking input shows the garage is usable again once the popup is gone.
			Assert.True(UIInput.TakesInput(game.Find("Paintings")));

			EnterGarage(game);
			Assert.Contains("Muscle", game.Texts());
			Assert.True(Context.IsCarUnlocked(1));
			Assert.Null(MenuCar(1).GetComponent<WireFrame>());
			Assert.Empty(EngineHost.Exceptions);
		}
	}

	[Fact]
	public void PaintTheCarWithAColourButton()
	{
		using(GameRunner game = new GameRunner())
		{
			EnterGarage(game);
			OpenBar(game, "Paintings");
			game.Tap("ColorBlue/InvisibleButton");
			// Blue becomes ACTIVE and red, which was not picked, stays NORMAL.
			Assert.Equal(Color.blue, MenuCar(0).renderer.material.color);
			Assert.Equal(UIButton.CONTROL_STATE.ACTIVE, Button(game, "ColorBlue").controlState);
			Assert.Equal(UIButton.CONTROL_STATE.NORMAL, Button(game, "ColorRed").controlState);
			game.Seconds(3);

			EnterGarage(game);
			// Blue is kept in the save as colour id 1 for car 0.
			Assert.Equal(1, Context.GetCarColorId(0));
			Assert.Equal(Color.blue, MenuCar(0).renderer.material.color);
			Assert.Empty(EngineHost.Exceptions);
		}
	}

	[Fact]
	public void BuyAStickerThenPutItOnAndRaceWithItAndThePaint()
	{
		using(GameRunner game = new GameRunner())
		{
			EnterGarage(game);
			OpenBar(game, "Stickers");
			// The $200 sticker takes the starting $1000 to $800. Its price disappears once it is
			// bought, and buying alone does not put it on the car.
			Assert.Contains("$200", game.Texts());
			game.Tap("StickerFlames/Dollar");
			Assert.Contains("Cost $200", game.Texts());
			game.Tap("BuyPopup/BuyButton");
			game.Seconds(2);
			Assert.Contains("$800", game.Texts());
			Assert.DoesNotContain("$200", game.Texts());
			Assert.False(MenuCar(0).GetComponent<lwCar_Custom>().StickerRenderer.enabled);

			// Once it is owned, a tap puts the sticker on, using the first texture of sticker set
			// 0.
			game.Tap("StickerFlames/InvisibleButton");
			Renderer sticker = MenuCar(0).GetComponent<lwCar_Custom>().StickerRenderer;
			Assert.True(sticker.enabled);
			Assert.Same(AssetHolder.get().GetStickerSet(0, 0).texture, sticker.material.mainTexture);
			Assert.Equal(UIButton.CONTROL_STATE.ACTIVE, Button(game, "StickerFlames").controlState);
			game.Seconds(3);

			EnterGarage(game);
			// The save keeps sticker 0 on car 0 and the lower cash.
			Assert.Equal(0, Context.GetEquipedSticker(0));
			Assert.Contains("$800", game.Texts());

			// The race car wears the paint and the sticker; the AIs keep their own.
			OpenBar(game, "Paintings");
			// Solo, FreeRun and two taps on Race0 reach the race, as in CareerTests.
			game.Tap("ColorBlue/InvisibleButton");
			game.Tap("MenuGarage/BackTitle");
			game.Seconds(1.5f);
			game.Tap("Solo");
			game.Seconds(1.5f);
			game.Tap("FreeRun");
			game.Seconds(1.5f);
			game.Tap("Race0/InvisibleButton");
			game.Tap("Race0/InvisibleButton");
			game.RunUntilLevel("Race");
			game.Seconds(1);
			GameState race = GameSingleton.Instance.gameState;
			lwCar_Custom custom = race.playerObj.GetComponent<lwCar_Custom>();
			Assert.Equal(Color.blue, custom.BodyRenderers[0].material.color);
			Assert.True(custom.StickerRenderer.enabled);
			Assert.Same(AssetHolder.get().GetStickerSet(0, 0).texture, custom.StickerRenderer.material.mainTexture);
			// The first AI car's visual prefab must keep a body that is not blue and no sticker.
			lwCar_Custom aiCustom = race.AIs[0].Steering.visual.visualPrefab.GetComponent<lwCar_Custom>();
			Assert.NotEqual(Color.blue, aiCustom.BodyRenderers[0].material.color);
			Assert.False(aiCustom.StickerRenderer.enabled);
			Assert.Empty(EngineHost.Exceptions);
		}
	}

	[Fact]
	public void BuyAnUpgradeAndItGoesOnTheCar()
	{
		using(GameRunner game = new GameRunner())
		{
			EnterGarage(game);
			float fTurbo = Slider(game, "Turbo");
			OpenBar(game, "Upgrades");
			game.Tap("UpgrTurbo");
			game.Seconds(1);
			// "$500" is checked twice: here as the price, and after buying as the cash left from
			// $1000, once the price label has been emptied.
			Assert.Contains("$500", game.Texts());
			game.Tap("UpgrTurbo/Level1/Dollar");
			Assert.Contains("Cost $500", game.Texts());
			game.Tap("BuyPopup/BuyButton");
			game.Seconds(2);
			Assert.Contains("$500", game.Texts());
			Assert.Equal("", game.Find("UpgrTurbo/Level1/Dollar/Price").GetComponent<SpriteText>().Text);
			// Buying equips the upgrade at once; here that is slot 3, level 1, for car 0.
			Assert.Equal(1, Context.UpgradeEquiped(0, 3));
			Assert.True(MenuCar(0).GetComponent<lwCar_Upgrades>().IsTurboEquiped);
			Assert.Equal(UIButton.CONTROL_STATE.ACTIVE, Button(game, "UpgrTurbo/Level1").controlState);
			Assert.True(Slider(game, "Turbo") > fTurbo);
			game.Seconds(3);

			EnterGarage(game);
			Assert.Equal(1, Context.UpgradeEquiped(0, 3));
			// IsUpgradeUnlocked returns an int, and 1 is expected for car 0, slot 3, level 1.
			Assert.Equal(1, Context.IsUpgradeUnlocked(0, 3, 1));
			Assert.Empty(EngineHost.Exceptions);
		}
	}

	[Fact]
	public void TooLittleCashBuysNothing()
	{
		using(GameRunner game = new GameRunner())
		{
			EnterGarage(game);
			// Stars are now enough but cash is not, so the refusal message carries the price.
			Context.SetPlayerStarCount(3);
			game.Tap("CarRight");
			game.Seconds(1);
			game.Tap("CarButton");
			Assert.Contains("Not enough cash! Cost $4000", game.Texts());
			game.Tap("BuyPopup/OkButton");
			game.Tap("CarLeft");
			game.Seconds(1);

			// Taking away 500 leaves $500, below the $600 checker sticker.
			Context.ModifyCash(-500);
			OpenBar(game, "Stickers");
			game.Tap("StickerChecker/Dollar");
			Assert.Contains("Not enough cash! Cost $600", game.Texts());
			game.Tap("BuyPopup/OkButton");
			// Neither purchase went through, and cash is still 500.
			Assert.False(Context.IsCarUnlocked(1));
			Assert.False(Context.IsStickerUnlocked(0, 4));
			Assert.Equal(500, Context.GetPlayerCash());
			Assert.Empty(EngineHost.Exceptions);
		}
	}

	[Fact]
	public void AnUpgradeLevelNeedsItsStars()
	{
		using(GameRunner game = new GameRunner())
		{
			EnterGarage(game);
			OpenBar(game, "Upgrades");
			game.Tap("UpgrSpoiler");
			game.Seconds(1);
			// Without stars, spoiler level 2 is DISABLED and hides its price, yet a tap still
			// explains how many stars it needs.
			Assert.Equal(UIButton.CONTROL_STATE.DISABLED, Button(game, "UpgrSpoiler/Level2").controlState);
			Assert.DoesNotContain("$1200", game.Texts());
			game.Tap("UpgrSpoiler/Level2/InvisibleButton");
			Assert.Contains("You need 3 stars to unlock this upgrade", game.Texts());
			game.Tap("BuyPopup/OkButton");
			Assert.Equal(0, Context.IsUpgradeUnlocked(0, 2, 2));

			// The new star count shows within two frames: the $1200 price appears without the bar
			// being reopened, and nothing is charged.
			Context.SetPlayerStarCount(3);
			game.Frames(2);
			Assert.Contains("$1200", game.Texts());
			Assert.Equal(1000, Context.GetPlayerCash());
			Assert.Empty(EngineHost.Exceptions);
		}
	}

	[Fact]
	public void TappingWhatIsOnTheCarTakesItOff()
	{
		using(GameRunner game = new GameRunner())
		{
			EnterGarage(game);
			Context.UnlockSticker(0, 1);
			Context.UnlockUpgrade(0, 0, 1);
			OpenBar(game, "Stickers");
			game.Tap("StickerStripes/InvisibleButton");
			Assert.Equal(1, Context.GetEquipedSticker(0));
			// A second tap on the equipped sticker takes it off, which is stored as -1.
			game.Tap("StickerStripes/InvisibleButton");
			Assert.Equal(-1, Context.GetEquipedSticker(0));
			Assert.False(MenuCar(0).GetComponent<lwCar_Custom>().StickerRenderer.enabled);
			Assert.Equal(UIButton.CONTROL_STATE.NORMAL, Button(game, "StickerStripes").controlState);

			OpenBar(game, "Upgrades");
			game.Tap("UpgrBullBar");
			game.Seconds(1);
			game.Tap("UpgrBullBar/Level1/InvisibleButton");
			Assert.True(MenuCar(0).GetComponent<lwCar_Upgrades>().IsBullbarsEquiped);
			game.Tap("UpgrBullBar/Level1/InvisibleButton");
			Assert.Equal(0, Context.UpgradeEquiped(0, 0));
			Assert.False(MenuCar(0).GetComponent<lwCar_Upgrades>().IsBullbarsEquiped);
			Assert.Equal(UIButton.CONTROL_STATE.NORMAL, Button(game, "UpgrBullBar/Level1").controlState);
			// Expected cash is the starting 1000 less 300 and 500 for the two context unlocks at
			// the start. Putting items on and taking them off cost nothing.
			Assert.Equal(1000 - 300 - 500, Context.GetPlayerCash());
			Assert.Empty(EngineHost.Exceptions);
		}
	}
}
