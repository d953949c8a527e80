/*
 * An end-to-end test runs a networked race between two players. One is the game in this process,
 * driven through GameRunner. The other is the host program started as a child process and scripted
 * through its stdin. Peer gives that process its own temporary data folder with the same port in
 * its PlayerPrefs, and Step turns a batch of commands into the screen it prints afterwards. The
 * test steps both sides half a second at a time and checks the result and ranking on both screens.
 * It then starts a second race in which stray UDP messages change nothing and the peer quitting
 * shows "Connection lost".
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using UnityEngine;
using Xunit;

public class MultiTests
{
	/// <summary>
	/// Both players' PlayerPrefs get this port, and the stranger's datagrams are sent to it as
	/// well.
	/// </summary>
	const int PORT = 25731;

	/// <summary>
	/// The other player: the host program in a process of its own, fed commands on its stdin.
	/// </summary>
	sealed class Peer : IDisposable
	{
		readonly Process m_process;
		/// <summary>
		/// The output callback fills this queue on another thread and Step drains it, so a read can
		/// wait with a timeout instead of blocking forever.
		/// </summary>
		readonly BlockingCollection<string> m_lines = new BlockingCollection<string>();
		public readonly string DataPath;

		public Peer()
		{
			// A fresh folder for each Peer keeps its prefs and saves apart from those of the game
			// under test.
			DataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(DataPath);
			File.WriteAllText(Path.Combine(DataPath, "PlayerPrefs.txt"), "NetPort\tint\t" + PORT + "\n");
			ProcessStartInfo info = new ProcessStartInfo("dotnet");
			info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Host.dll"));
			info.ArgumentList.Add("--data");
			info.ArgumentList.Add(DataPath);
			info.RedirectStandardInput = true;
			info.RedirectStandardOutput = true;
			info.UseShellExecute = false;
			m_process = Process.Start(info);
			// A null Data marks the end of the stream, so it is not queued.
			m_process.OutputDataReceived += (sender, e) => { if(e.Data != null) m_lines.Add(e.Data); };
			m_process.BeginOutputReadLine();
		}

		/// <summary>
		/// Runs the commands and returns the screen after them, its level line first. An unknown
		/// command after "screen" marks its end.
		/// </summary>
		public List<string> Step(params string[] commands)
		{
			foreach(string sCommand in commands)
				m_process.StandardInput.WriteLine(sCommand);
			// "end" is not a host command, so the error line it causes marks that everything
			// printed by "screen" has arrived.
			m_process.StandardInput.WriteLine("screen");
			m_process.StandardInput.WriteLine("end");
			m_process.StandardInput.Flush();
			List<string> screen = new List<string>();
			string sLine;
			// Each line is waited for up to 60 seconds, and a longer silence ends in
			// TimeoutException.
			while(m_lines.TryTake(out sLine, TimeSpan.FromSeconds(60)))
			{
				if(sLine == "? unknown command: end")
					return screen;
				// A new level header drops any lines gathered before it, so only the last screen
				// is returned.
				if(sLine.StartsWith("== level "))
					screen.Clear();
				screen.Add(sLine);
			}
			throw new TimeoutException("the other player did not answer");
		}

		/// <summary>
		/// Ends the program as a player does.
		/// </summary>
		public void Quit()
		{
			m_process.StandardInput.WriteLine("quit");
			m_process.StandardInput.Flush();
			Assert.True(m_process.WaitForExit(10000), "the other player did not quit");
		}

		public void Dispose()
		{
			// The process may already have exited after Quit, so writing to its stdin can throw
			// IOException, which is ignored here.
			try
			{
				m_process.StandardInput.WriteLine("quit");
				m_process.StandardInput.Close();
			}
			catch(IOException) { }
			if(!m_process.WaitForExit(10000))
				m_process.Kill();
			m_process.Dispose();
			try { Directory.Delete(DataPath, true); } catch(IOException) { }
		}
	}

	static void Go(GameRunner game, string sName)
	{
		game.Tap(sName);
		game.Seconds(1.5f);
	}

	[Fact]
	public void HostAndJoinedPlayerRaceEachOtherAndGoBackToTheMenuOrWhenOneLeaves()
	{
		using(GameRunner game = new GameRunner())
		using(Peer peer = new Peer())
		{
			// The port is written before Start so the game reads it at startup, matching the peer.
			File.WriteAllText(Path.Combine(game.DataPath, "PlayerPrefs.txt"), "NetPort\tint\t" + PORT + "\n");
			game.Start();
			game.RunUntilLevel("menu");
			game.Seconds(2);
			Go(game, "Solo");
			Go(game, "Multi");
			Go(game, "Host");
			game.Tap("Race0/InvisibleButton");
			game.Tap("Race0/InvisibleButton");
			game.Seconds(1);
			Assert.Contains("Waiting for players...", game.Texts());

			// The peer first waits 8 seconds to reach the menu, then goes to Join, and half a
			// second later still shows the menu.
			Assert.Contains("== level menu", peer.Step("seconds 8", "click Solo", "seconds 1.5", "click Multi", "seconds 1.5", "click Join", "seconds 0.5"));

			// Both run half a second in turn until the race is over on both.
			GameContext context = GameSingleton.Instance.context;
			Input.SetAxis("Throttle", 1.0f);
			peer.Step("axis Throttle 1");
			List<string> peerScreen = null;
			float fGhostZ = 0f;
			bool bGhostMoved = false;
			// 240 rounds of half a second on each side cap the race at two minutes of game time.
			for(int i = 0; i < 240; ++i)
			{
				game.Seconds(0.5f);
				peerScreen = peer.Step("seconds 0.5");
				GameState race = GameSingleton.Instance.gameState;
				if(race != null && race.phase == GameState.Phase.Racing && context.others[0].visualObj != null)
				{
					NetworkCar ghost = context.others[0].visualObj.GetComponent<NetworkCar>();
					// Progress counts only when PlayerZ has grown by more than a metre since the
					// last recorded value. bGhostMoved reflects the car's z at the latest such
					// update: PlayerZ going from 0 to 3 with the car at z 12 sets it true.
					if(ghost != null && ghost.PlayerZ > fGhostZ + 1f)
					{
						bGhostMoved = ghost.transform.position.z > 10f;
						fGhostZ = ghost.PlayerZ;
					}
				}
				// The loop stops once the host has reached EndOfRace and the peer's screen lists a
				// second ranking name.
				if(race != null && race.phase == GameState.Phase.EndOfRace && peerScreen.Any(s => s.Contains("EndBoxPanel/Ranking/Name2")))
					break;
			}
			GameState state = GameSingleton.Instance.gameState;
			Assert.Equal(GameState.Phase.EndOfRace, state.phase);
			Assert.True(fGhostZ > 0f, "the joined player's progress never came");
			Assert.True(bGhostMoved, "the ghost car never moved");
			Assert.True(state.Arrived[0] && state.Arrived[1]);
			Assert.Contains("== level Race", peerScreen);

			// Waits up to 600 frames for the button to take input.
			for(int i = 0; i < 10 * 60 && !UIInput.TakesInput(game.Find("EndMenuButton")); ++i)
				game.Frames(1);
			// Each player is named by its network id on both screens.
			foreach(string sName in new[] { "EndBoxPanel/Ranking/Name1", "EndBoxPanel/Ranking/Name2" })
				Assert.Contains(Program.Path(game.Find(sName)) + ": " + game.Find(sName).GetComponent<SpriteText>().PlainText, peerScreen);
			game.Tap("EndMenuButton");
			game.RunUntilLevel("menu");
			Assert.Contains("== level menu", peer.Step("seconds 3", "click EndMenuButton", "seconds 3"));
			Assert.Null(context.NetworkPrefabInstance);
			Assert.False(Network.isServer);

			// A second race: a stranger's HELLO and BYE change nothing, then the joined player quits.
			Go(game, "Host");
			game.Tap("Race0/InvisibleButton");
			game.Tap("Race0/InvisibleButton");
			peer.Step("click Join", "seconds 0.5");
			for(int i = 0; i < 60; ++i)
			{
				game.Seconds(0.5f);
				peer.Step("seconds 0.5");
				GameState race = GameSingleton.Instance.gameState;
				if(race != null && race.phase == GameState.Phase.Racing)
					break;
			}
			// Port 0 lets the system pick a free local port for the stranger.
			using(UdpClient stranger = new UdpClient(0))
			{
				foreach(string sMessage in new[] { "HELLO", "BYE" })
					stranger.Send(Encoding.UTF8.GetBytes(sMessage), sMessage.Length, new IPEndPoint(UDPConnection.Address, PORT));
				game.Seconds(1);
				// Nothing was sent back to the stranger within that second.
				Assert.Equal(0, stranger.Available);
			}
			Assert.Equal(GameState.Phase.Racing, GameSingleton.Instance.gameState.phase);
			peer.Quit();
			for(int i = 0; i < 60 && !game.Texts().Contains("Connection lost"); ++i)
				game.Frames(1);
			Assert.Contains("Connection lost", game.Texts());
			game.RunUntilLevel("menu");
			Assert.Null(context.NetworkPrefabInstance);
			Assert.Empty(EngineHost.Exceptions);
		}
	}
}
