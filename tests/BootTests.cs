/*
 * Drives the game from its first level through the host loop. It checks the boot order Intro,
 * VideoPCTrailer, Loading, menu; the memory tracker level; which GameSingleton instance is used;
 * and that the save in the data folder brings back cash, language and the micromachine flag on the
 * next start. Each test owns a GameRunner whose Dispose removes that test's data folder. A second
 * Start on the same runner keeps the folder, which is how a restart is played out.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class BootTests
{
	[Fact]
	public void TheIntroPlaysToItsEndAndAClickSkipsTheTrailer()
	{
		using(GameRunner game = new GameRunner())
		{
			game.Start();
			Assert.Equal("Intro", Application.loadedLevelName);
			// Still Intro after 2.5 s, so the intro is not cut short. The trailer then gets only 1
			// s, which RunUntilLevel runs as 60 frames.
			game.Seconds(2.5f);
			Assert.Equal("Intro", Application.loadedLevelName);
			game.RunUntilLevel("VideoPCTrailer", 1);
			// Two frames let the trailer settle before the click, and Loading must follow within
			// two more frames.
			game.Frames(2);
			Input.SimulateMouseClick();
			game.Frames(2);
			Assert.Equal("Loading", Application.loadedLevelName);
		}
	}

	[Fact]
	public void TheMemoryTrackerLevelListsNewObjectsThenGoesToTheMenu()
	{
		using(GameRunner game = new GameRunner())
		{
			game.Start("MemoryTracker");
			game.Frames(3);
			Assert.Contains("MemoryTracker compare", GUI.LastFrameButtons);
			GUI.SimulatePress("MemoryTracker snapshot");
			game.Frames(1);
			new GameObject("MadeAfterTheSnapshot");
			// The compare press below is expected to write this file in the working folder.
			// Deleting it first makes sure the read sees only this run's output.
			string sFile = "MemStats_00.txt";
			File.Delete(sFile);
			GUI.SimulatePress("MemoryTracker compare");
			game.Frames(1);
			Assert.Contains("--> MadeAfterTheSnapshot", File.ReadAllText(sFile));
			File.Delete(sFile);
			GUI.SimulatePress("ProceedToLoading");
			game.RunUntilLevel("menu");
		}
	}

	[Fact]
	public void BootReachesTheMenuThroughLoadingAndWritesASave()
	{
		using(GameRunner game = new GameRunner())
		{
			game.Start();
			game.RunUntilLevel("VideoPCTrailer");
			game.RunUntilLevel("Loading");
			bool bTextShown = false;
			// At most 600 frames are watched for the Loading text. The loop stops as soon as the
			// level changes, so the next assert fails if the menu was not reached by then.
			for(int i = 0; i < 600 && Application.loadedLevelName == "Loading"; ++i)
			{
				bTextShown |= game.Texts().Contains("Loading...");
				game.Frames(1);
			}
			Assert.True(bTextShown);
			Assert.Equal("menu", Application.loadedLevelName);
			game.Seconds(3);
			Assert.True(File.Exists(Path.Combine(game.DataPath, SaveLoad.FILE_NAME)));
		}
	}

	[Fact]
	public void TheGameSingletonOnTheSceneObjectIsTheOneUsed()
	{
		using(GameRunner game = new GameRunner())
		{
			game.Start();
			GameObject go = GameSingleton.Instance.gameObject;
			// Destroying the component and running one frame frees the slot, so the component
			// added next must become Instance.
			Object.Destroy(GameSingleton.Instance);
			game.Frames(1);
			GameSingleton onScene = go.AddComponent<GameSingleton>();
			Assert.Same(onScene, GameSingleton.Instance);
		}
	}

	[Fact]
	public void SavedGameComesBackAfterARestart()
	{
		using(GameRunner game = new GameRunner())
		{
			game.Start();
			game.RunUntilLevel("menu");
			GameContext context = GameSingleton.Instance.context;
			context.ModifyCash(250);
			context.SetCurrentLanguage(1);
			context.SetIsMicromachine(true);
			// The 3 s wait matches the one after which the boot test finds the save file. The next
			// Start reuses this runner's data folder.
			game.Seconds(3);

			game.Start();
			game.RunUntilLevel("menu");
			context = GameSingleton.Instance.context;
			Assert.Equal(SaveLoad.STARTING_CASH + 250, context.GetPlayerCash());
			Assert.Equal(1, context.GetCurrentLanguage());
			Assert.Equal("FR", lwLangManager.GetInstance().GetCurrentLanguageName());
			Assert.True(context.GetIsMicromachine());
		}
	}
}
