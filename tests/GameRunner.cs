using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Runs the game as the host does: the build's levels in the engine stand-in's loop, with a data
/// folder of its own per test.
/// </summary>
public sealed class GameRunner : IDisposable
{
	public readonly string DataPath;

	public GameRunner(string sDataPath = null)
	{
		DataPath = sDataPath ?? Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(DataPath);
	}

	public void Start(string sFirstLevel = null)
	{
		EngineHost.Start(new GameBuild(), DataPath, Path.Combine(AppContext.BaseDirectory, "Resources"), sFirstLevel);
	}

	/// <summary>
	/// Runs frames until the level is loaded; fails after the given number of seconds.
	/// </summary>
	public void RunUntilLevel(string sLevel, float fMaxSeconds = 30.0f)
	{
		for(int i = 0; i < fMaxSeconds * 60 && Application.loadedLevelName != sLevel; ++i)
			EngineHost.RunFrame();
		Assert.Equal(sLevel, Application.loadedLevelName);
	}

	public void Frames(int n) { EngineHost.RunFrames(n); }

	public void Seconds(float f) { EngineHost.RunSeconds(f); }

	/// <summary>
	/// The object whose path is the name or ends with /name, as the host's commands find it.
	/// </summary>
	public GameObject Find(string sName)
	{
		return Program.Find(sName);
	}

	public void Tap(string sName)
	{
		Assert.True(UIInput.Tap(Find(sName)), sName + " takes no input");
		Frames(2);
	}

	/// <summary>
	/// Every text shown now, as the host's screen command lists them.
	/// </summary>
	public string[] Texts()
	{
		return EngineHost.SceneObjects().Where(go => go.active).Select(go => go.GetComponent<SpriteText>())
			.Where(t => t != null && t.Shown).Select(t => t.PlainText).ToArray();
	}

	public void Dispose()
	{
		try { Directory.Delete(DataPath, true); } catch(IOException) { }
	}
}
