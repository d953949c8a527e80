using System.Linq;
using UnityEngine;
using Xunit;

public class RaceTests
{
	/// <summary>
	/// Taps a control and lets the carousel turn.
	/// </summary>
	static void Go(GameRunner game, string sName)
	{
		game.Tap(sName);
		game.Seconds(1.5f);
	}

	[Fact]
	public void FreeRunWithTheThrottleHeldFinishesAndSavesTheBestTime()
	{
		using(GameRunner game = new GameRunner())
		{
			game.Start();
			game.RunUntilLevel("menu");
			game.Seconds(2);
			int nCashBefore = GameSingleton.Instance.context.GetSaveGame().playerData.Cash;
			Go(game, "Solo");
			Go(game, "FreeRun");
			game.Tap("Race0/InvisibleButton");
			game.Tap("Race0/InvisibleButton");
			game.RunUntilLevel("Race");
			game.Seconds(1);
			GameState race = GameSingleton.Instance.gameState;
			Assert.NotNull(race);

			Input.SetAxis("Throttle", 1.0f);
			for(int i = 0; i < 120 * 60 && race.phase != GameState.Phase.EndOfRace; ++i)
				game.Frames(1);
			Assert.Equal(GameState.Phase.EndOfRace, race.phase);
			Assert.True(race.Arrived[0]);
			int nRank = race.Ranking[0];
			float fTime = race.ArrivalRaceTime[nRank - 1];

			// The end box shows the rank lines, then the end menu button goes back to the menu.
			for(int i = 0; i < 10 * 60 && !UIInput.TakesInput(game.Find("EndMenuButton")); ++i)
				game.Frames(1);
			string sRankLine = new string[] { "1st", "2nd", "3rd", "4th" }[nRank - 1]
				+ string.Format("   {0:00}:{1:00}.{2:00}", (int)fTime / 60, (int)fTime % 60, (int)(fTime * 100f) % 100);
			Assert.Contains(sRankLine, game.Texts());
			game.Tap("EndMenuButton");
			game.RunUntilLevel("menu");
			game.Seconds(3);
			Assert.True(UIInput.TakesInput(game.Find("Race0/InvisibleButton")));

			SaveData save = SaveLoad.Load();
			Assert.Equal(fTime, save.freeRun.FreeRunBestTime[0].fTime);
			Assert.Equal(nRank, save.freeRun.FreeRunBestRank[0].nRank);
			Assert.True(save.playerData.Cash >= nCashBefore);
			Assert.Empty(EngineHost.Exceptions);
		}
	}

	[Fact]
	public void CareerRaceWonWithTheBoostEarnsItsStarsAndBountyAndGoesBackToTheCup()
	{
		using(GameRunner game = new GameRunner())
		{
			game.Start();
			game.RunUntilLevel("menu");
			game.Seconds(2);
			int nCashBefore = GameSingleton.Instance.context.GetPlayerCash();
			Go(game, "Solo");
			Go(game, "Career");
			Go(game, "Cup-1");
			game.Tap("Race0/InvisibleButton");
			game.Tap("Race0/InvisibleButton");
			game.RunUntilLevel("Race");
			game.Seconds(1);
			GameState race = GameSingleton.Instance.gameState;

			Input.SetAxis("Throttle", 1.0f);
			Input.SetAxis("Boost", 1.0f);
			for(int i = 0; i < 120 * 60 && race.phase != GameState.Phase.EndOfRace; ++i)
				game.Frames(1);
			Assert.Equal(1, race.Ranking[0]);
			// The new stars bring rewards: the rewards button comes first, then the end menu.
			for(int i = 0; i < 20 * 60 && !UIInput.TakesInput(game.Find("RewardsButton")); ++i)
				game.Frames(1);
			game.Tap("RewardsButton");
			Assert.Contains(game.Texts(), t => t.Contains("Turbo - level 2"));
			game.Tap("EndMenuButton");
			game.RunUntilLevel("menu");
			game.Seconds(3);

			Assert.Contains("Rookie Cup : select a race", game.Texts());
			SaveData save = SaveLoad.Load();
			Assert.Equal(3, save.careerData.CareerStarCupCount[0][0]);
			Assert.True(save.playerData.Cash >= nCashBefore + 500 + 1000 + 2000);
			Assert.Empty(EngineHost.Exceptions);
		}
	}
}
