/*
 * Walks the menu level's panels and settings: each panel opened from the title and closed again,
 * the quit confirmation, volumes and camera mode, language, credits, and the cash and star bars.
 * Settings tests wait 3 s and then call EnterMenu again, which restarts on the same data folder,
 * so what shows afterwards comes from the save.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class MenuTests
{
	/// <summary>
	/// Boots to the menu and lets its fade-in end.
	/// </summary>
	static void EnterMenu(GameRunner game)
	{
		game.Start();
		game.RunUntilLevel("menu");
		game.Seconds(2);
	}

	/// <summary>
	/// Taps a control and lets the carousel turn.
	/// </summary>
	static void Go(GameRunner game, string sName)
	{
		game.Tap(sName);
		game.Seconds(1.5f);
	}

	[Fact]
	public void PanelsOpenFromTheTitleAndBack()
	{
		using(GameRunner game = new GameRunner())
		{
			EnterMenu(game);
			Assert.Contains("Play", game.Texts());
			Go(game, "Solo");
			Assert.Contains("Free run", game.Texts());
			// Assert.Contains on the text array matches whole texts, so this checks that the
			// title's Play label is no longer shown.
			Assert.DoesNotContain("Play", game.Texts());
			Go(game, "Career");
			Assert.Contains("Rookie Cup", game.Texts());
			Go(game, "MenuCareer/BackSolo");
			Go(game, "Multi");
			Assert.Contains("Host a game", game.Texts());
			Go(game, "MenuMulti/BackSolo");
			Go(game, "MenuSolo/BackTitle");
			Go(game, "Garage");
			Assert.Contains("Roadster", game.Texts());
			Go(game, "MenuGarage/BackTitle");
			Go(game, "Options");
			Assert.Contains("Sound effects", game.Texts());
			Go(game, "MenuOptions/BackTitle");
			Assert.Contains("Play", game.Texts());
			Assert.DoesNotContain("Back", game.Texts());
			Assert.Empty(EngineHost.Exceptions);
		}
	}

	[Fact]
	public void QuitAsksFirstThenEndsTheGame()
	{
		using(GameRunner game = new GameRunner())
		{
			EnterMenu(game);
			game.Tap("Quit");
			Assert.Contains("Quit the game?", game.Texts());
			// The quit prompt uses BuyPopup: its cancel button closes it without quitting, and
			// BuyButton confirms.
			game.Tap("BuyPopup/CancelButton");
			Assert.DoesNotContain("Quit the game?", game.Texts());
			Assert.False(EngineHost.HasQuit);
			game.Tap("Quit");
			game.Tap("BuyPopup/BuyButton");
			Assert.True(EngineHost.HasQuit);
		}
	}

	[Fact]
	public void VolumesAndCameraModeAreAppliedAndKeptAfterARestart()
	{
		using(GameRunner game = new GameRunner())
		{
			EnterMenu(game);
			Go(game, "Options");
			Assert.True(UIInput.SetSliderValue(game.Find("slider_bgm"), 0.5f));
			Assert.True(UIInput.SetSliderValue(game.Find("slider_sfx"), 0.25f));
			game.Frames(2);
			game.Tap("CameraMod");
			Assert.Contains("Camera: helicam", game.Texts());
			// The effects slider sets the global listener volume directly.
			Assert.Equal(0.25f, AudioListener.volume);
			// The ambient source is expected at 0.6 of the music slider, 0.5 × 0.6 = 0.3, compared
			// to 3 decimals.
			Assert.Equal(0.5f * 0.6f, GameSingleton.Instance.context.GetAudioSource(GameContext.AUDIOSRC_AMB).volume, 3);
			game.Seconds(3);

			EnterMenu(game);
			Go(game, "Options");
			Assert.Equal(0.5f, game.Find("slider_bgm").GetComponent<UISlider>().Value);
			Assert.Equal(0.25f, game.Find("slider_sfx").GetComponent<UISlider>().Value);
			Assert.Contains("Camera: helicam", game.Texts());
			Assert.Empty(EngineHost.Exceptions);
		}
	}

	[Fact]
	public void LanguageChangesTheTextsAtOnceAndIsKept()
	{
		using(GameRunner game = new GameRunner())
		{
			EnterMenu(game);
			Go(game, "Options");
			Go(game, "Languages");
			Assert.Contains("English", game.Texts());
			game.Tap("LangFR/InvisibleButton");
			// The texts change within the two frames that Tap runs, with no panel reload.
			Assert.Contains("Musique", game.Texts());
			Assert.Contains("Francais", game.Texts());
			game.Seconds(3);

			EnterMenu(game);
			// After the restart the title reads Jouer, so the language came back from the save.
			Assert.Contains("Jouer", game.Texts());
			Assert.Empty(EngineHost.Exceptions);
		}
	}

	[Fact]
	public void CreditsScrollThenGiveTheOptionsBack()
	{
		using(GameRunner game = new GameRunner())
		{
			EnterMenu(game);
			Go(game, "Options");
			Go(game, "Credits");
			// A predicate is used because the credits line holds more than the role name, so a
			// whole-text match would fail.
			Assert.Contains(game.Texts(), t => t.Contains("Lead programmer"));
			Assert.DoesNotContain("Back", game.Texts());
			// The Back button is hidden while the credits run, and Escape cuts them short.
			Input.SimulateKey(KeyCode.Escape);
			game.Seconds(1);
			Assert.Contains("Back", game.Texts());

			// Left alone, the credits end by themselves and the panel comes back.
			Go(game, "Credits");
			// Thirty seconds must outlast the scroll. Afterwards BackTitle must take input again.
			game.Seconds(30);
			Assert.DoesNotContain(game.Texts(), t => t.Contains("Lead programmer"));
			Assert.Contains("Back", game.Texts());
			Assert.True(UIInput.TakesInput(game.Find("MenuOptions/BackTitle")));
			Assert.Empty(EngineHost.Exceptions);
		}
	}

	[Fact]
	public void MoneyAndStarBarsShowTheSave()
	{
		using(GameRunner game = new GameRunner())
		{
			EnterMenu(game);
			Assert.Contains("$" + SaveLoad.STARTING_CASH, game.Texts());
			// A fresh save shows 0/36 stars. Two stars set on one race appear as 2/36 once the
			// next panel turn refreshes the bars.
			Assert.Contains("0/36", game.Texts());
			GameContext context = GameSingleton.Instance.context;
			context.ModifyCash(250);
			context.SetCupRaceStarCount(0, 0, 2);
			Go(game, "Solo");
			Assert.Contains("$" + (SaveLoad.STARTING_CASH + 250), game.Texts());
			Assert.Contains("2/36", game.Texts());
			Assert.Empty(EngineHost.Exceptions);
		}
	}
}
