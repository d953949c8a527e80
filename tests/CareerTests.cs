/*
 * Plays through the Solo panel into Free run and Career. It covers cup and race locks, star icons,
 * the best time or goal shown when a race is first picked, and the context fields set once the
 * race level starts. Tests set stars or times directly on the GameContext, then tap controls by
 * their path. A first tap on a race selects it and shows its text, and a second tap starts it.
 * Each test ends by checking that the engine host recorded no exception.
 */
using UnityEngine;
using Xunit;

public class CareerTests
{
	/// <summary>
	/// Boots to the menu, lets its fade-in end and opens the solo panel.
	/// </summary>
	static GameContext EnterSolo(GameRunner game)
	{
		game.Start();
		game.RunUntilLevel("menu");
		game.Seconds(2);
		Go(game, "Solo");
		return GameSingleton.Instance.context;
	}

	/// <summary>
	/// Taps a control and lets the carousel or the bar move.
	/// </summary>
	static void Go(GameRunner game, string sName)
	{
		game.Tap(sName);
		game.Seconds(1.5f);
	}

	/// <summary>
	/// A second pick of the selected race fades out and goes through "Loading" to "Race".
	/// </summary>
	static void StartPickedRace(GameRunner game, string sRace)
	{
		game.Tap(sRace + "/InvisibleButton");
		// Loading gets only 3 s. The LevelLoader on the context must already target Race before
		// that level is awaited.
		game.RunUntilLevel("Loading", 3);
		Assert.Equal("Race", GameSingleton.Instance.context.GetComponent<LevelLoader>().levelName);
		game.RunUntilLevel("Race");
	}

	static bool Shown(GameRunner game, string sName)
	{
		// A lock or star icon counts as visible only when its renderer is enabled.
		return game.Find(sName).renderer.enabled;
	}

	[Fact]
	public void FreeRunShowsTheBestTimeThenStartsTheTrack()
	{
		using(GameRunner game = new GameRunner())
		{
			GameContext context = EnterSolo(game);
			context.selectedRace = 2;
			// Records 83.45 s for race 2, which the label below must show as 01:23.45, that is 1
			// min 23.45 s.
			context.RecordRaceRankTime(2, 6, 83.45f, 0.0f);
			Go(game, "FreeRun");
			Assert.Contains("select a race", game.Texts());
			Assert.False(Shown(game, "Race2/Lock"));
			// Only the first tap, so the best time shows without the race starting.
			game.Tap("Race2/InvisibleButton");
			Assert.Contains("City - best time: 01:23.45", game.Texts());
			StartPickedRace(game, "Race2");
			Assert.Equal(RaceMode.FreeRun, context.raceMode);
			Assert.Equal(2, context.selectedRace);
			Assert.Empty(EngineHost.Exceptions);
		}
	}

	[Fact]
	public void CareerShowsCupsRacesAndGoalsThenStartsTheRace()
	{
		using(GameRunner game = new GameRunner())
		{
			GameContext context = EnterSolo(game);
			context.SetCupRaceStarCount(0, 0, 2);
			Go(game, "Career");
			// The two stars set above appear as the first figure of this counter.
			Assert.Contains("2 / 9", game.Texts());
			Assert.True(Shown(game, "Cup-2/Lock"));
			// After scrolling down, Master Cup is in view and Rookie Cup is not. Scrolling up
			// restores the first cup before it is opened.
			game.Tap("ScrollDown");
			Assert.Contains("Master Cup", game.Texts());
			Assert.DoesNotContain("Rookie Cup", game.Texts());
			game.Tap("ScrollUp");
			Go(game, "Cup-1");
			Assert.Contains("Rookie Cup : select a race", game.Texts());
			// Race 0 holds 2 stars, so Star2 shows and Star3 does not. Race1 is open because Race0
			// has a star, and Race2 stays locked because Race1 has none.
			Assert.True(Shown(game, "Race0/Star2"));
			Assert.False(Shown(game, "Race0/Star3"));
			Assert.False(Shown(game, "Race1/Lock"));
			Assert.True(Shown(game, "Race2/Lock"));
			game.Tap("Race0/InvisibleButton");
			Assert.Contains("Beach - 3 stars goal: finish 1 or better", game.Texts());
			game.Tap("Race1/InvisibleButton");
			Assert.Contains("Seaport - 1 star goal: finish 3 or better", game.Texts());
			StartPickedRace(game, "Race1");
			Assert.Equal(RaceMode.Career, context.raceMode);
			// Cup-1 on screen maps to cupIdx 0, and its second race gives index 1 both within the
			// cup and as selectedRace.
			Assert.Equal(0, context.cupIdx);
			Assert.Equal(1, context.cupRaceIdx);
			Assert.Equal(1, context.selectedRace);
			Assert.Empty(EngineHost.Exceptions);
		}
	}

	[Fact]
	public void ACupOpensOnlyOnceEveryRaceOfThePreviousCupHasAStar()
	{
		using(GameRunner game = new GameRunner())
		{
			GameContext context = EnterSolo(game);
			// Stars on these two races alone leave Street Cup shut. It opens only after the
			// player's star count is also set to 3, and Cup-3 stays locked even then.
			context.SetCupRaceStarCount(0, 0, 3);
			context.SetCupRaceStarCount(0, 1, 3);
			Go(game, "Career");
			Go(game, "Cup-2");
			Assert.DoesNotContain("Street Cup : select a race", game.Texts());

			Go(game, "MenuCareer/BackSolo");
			context.SetPlayerStarCount(3);
			Go(game, "Career");
			Assert.False(Shown(game, "Cup-2/Lock"));
			Assert.True(Shown(game, "Cup-3/Lock"));
			Go(game, "Cup-2");
			Assert.Contains("Street Cup : select a race", game.Texts());
			Assert.Empty(EngineHost.Exceptions);
		}
	}

	[Fact]
	public void ARaceStaysLockedUntilThePreviousRaceHasAStar()
	{
		using(GameRunner game = new GameRunner())
		{
			GameContext context = EnterSolo(game);
			Go(game, "Career");
			Go(game, "Cup-1");
			// Two taps on a locked race start nothing: two seconds later the level is still menu
			// and the lock still shows.
			game.Tap("Race1/InvisibleButton");
			game.Tap("Race1/InvisibleButton");
			game.Seconds(2);
			Assert.Equal("menu", Application.loadedLevelName);
			Assert.True(Shown(game, "Race1/Lock"));

			context.SetCupRaceStarCount(0, 0, 1);
			Go(game, "Cup-1");
			Assert.False(Shown(game, "Race1/Lock"));
			Assert.True(Shown(game, "Race2/Lock"));
			game.Tap("Race1/InvisibleButton");
			StartPickedRace(game, "Race1");
			Assert.Equal(1, context.cupRaceIdx);
			Assert.Empty(EngineHost.Exceptions);
		}
	}
}
