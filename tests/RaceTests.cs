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
			float fTime = race.timer.time;

			// The summary waits for a click, which goes back to the menu.
			for(int i = 0; i < 10 * 60 && !game.Texts().Any(t => t.Contains("Click to continue")); ++i)
				game.Frames(1);
			Assert.Contains(game.Texts(), t => t.StartsWith("RANK " + nRank + "/4"));
			Input.SimulateMouseClick();
			game.Frames(1);
			game.RunUntilLevel("menu");
			game.Seconds(3);

			SaveData save = SaveLoad.Load();
			Assert.Equal(fTime, save.freeRun.FreeRunBestTime[0].fTime, 1);
			Assert.Equal(nRank, save.freeRun.FreeRunBestRank[0].nRank);
			Assert.True(save.playerData.Cash >= nCashBefore);
			Assert.Empty(EngineHost.Exceptions);
		}
	}
}
