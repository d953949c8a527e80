using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class BootTests
{
	[Fact]
	public void Level0PlaysTheIntroThenAsksForLogos()
	{
		using(GameRunner game = new GameRunner())
		{
			game.Start();
			Assert.Equal("Intro", Application.loadedLevelName);
			Assert.NotNull(Object.FindObjectOfType(typeof(VideoPlayer)));
			game.Frames(1);
			Assert.Equal("Logos", Application.loadedLevelName);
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
