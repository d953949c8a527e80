// The host: plays the engine's part for the game. It starts the build at level 0 (or --level NAME),
// keeps the save in --data DIR, reads one command a line and prints what the screen shows.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

public static class Program
{
	/// <summary>
	/// Reads the arguments as flag/value pairs, starts the engine, then runs one command per line
	/// until the input ends or the game quits, and shuts the engine down.
	/// </summary>
	public static int Main(string[] args)
	{
		string level = null, data = System.IO.Path.Combine(Directory.GetCurrentDirectory(), "data");
		// Steps two at a time, so a trailing flag without a value is ignored.
		for (int i = 0; i + 1 < args.Length; i += 2)
		{
			if (args[i] == "--level") level = args[i + 1];
			else if (args[i] == "--data") data = args[i + 1];
		}
		Directory.CreateDirectory(data);
		GameBuild build = new GameBuild();
		// An unknown level only prints a warning; the name is still passed to Start.
		if (level != null && Array.IndexOf(build.Levels, level) < 0) Console.WriteLine("? no level named " + level);
		EngineHost.Start(build, data, System.IO.Path.Combine(AppContext.BaseDirectory, "Resources"), level);

		string line;
		// HasQuit is tested before each read, so the loop stops right after the line that quit.
		while (!EngineHost.HasQuit && (line = Console.ReadLine()) != null)
		{
			// Splits at the first space only: the command word, then the rest as one argument.
			string[] words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0) continue;
			string arg = words.Length > 1 ? words[1].Trim() : "";
			switch (words[0])
			{
				case "frames": EngineHost.RunFrames(int.Parse(arg)); break;
				case "seconds": EngineHost.RunSeconds(float.Parse(arg, CultureInfo.InvariantCulture)); break;
				case "click": Control(arg, go => UIInput.Tap(go)); break;
				case "hold": Control(arg, go => UIInput.Hold(go)); break;
				case "release": UIInput.Release(); EngineHost.RunFrames(2); break;
				case "slide":
					// The value follows the last space, so a control name may contain spaces, as
					// in "slide Music Volume 0.5".
					int cut = arg.LastIndexOf(' ');
					Control(arg.Substring(0, cut), go => UIInput.SetSliderValue(go, float.Parse(arg.Substring(cut + 1), CultureInfo.InvariantCulture)));
					break;
				// Each simulated mouse, key, button or GUI press is followed by one frame so the
				// game sees it.
				case "mouse": Input.SimulateMouseClick(); EngineHost.RunFrame(); break;
				case "key": Input.SimulateKey((KeyCode)Enum.Parse(typeof(KeyCode), arg, true)); EngineHost.RunFrame(); break;
				case "button": Input.SimulateButton(arg); EngineHost.RunFrame(); break;
				case "axis":
					string[] av = arg.Split(' ');
					// Runs no frame, so the axis value only acts during a later frames or seconds
					// command.
					Input.SetAxis(av[0], float.Parse(av[1], CultureInfo.InvariantCulture));
					break;
				case "gui": GUI.SimulatePress(arg); EngineHost.RunFrame(); break;
				case "screen": PrintScreen(); break;
				case "quit": Application.Quit(); break;
				default: Console.WriteLine("? unknown command: " + words[0]); break;
			}
		}
		EngineHost.Shutdown();
		return 0;
	}

	// A tap or a hold takes effect over the next frames, which the command runs.
	static void Control(string name, Func<GameObject, bool> act)
	{
		GameObject go = Find(name);
		if (go == null) { Console.WriteLine("? no control named " + name); return; }
		if (!act(go)) Console.WriteLine("? " + name + " takes no input now");
		// Runs even when the control refuses the input, but not when no control is found.
		EngineHost.RunFrames(2);
	}

	// The object whose path is NAME or ends with /NAME; an active one first.
	public static GameObject Find(string name)
	{
		// A name can be a path suffix: "Bar/Play" matches "Root/Bar/Play" but not
		// "Root/TopBar/Play".
		var found = EngineHost.SceneObjects().Where(go => Path(go) == name || Path(go).EndsWith("/" + name)).ToList();
		return found.FirstOrDefault(go => go.active && UIInput.FindControl(go) != null)
			?? found.FirstOrDefault(go => go.active) ?? found.FirstOrDefault();
	}

	public static string Path(GameObject go)
	{
		string path = go.name;
		// Prefixes each ancestor's name, giving for example "Root/Bar/Play".
		for (Transform t = go.transform.parent; t != null; t = t.parent) path = t.name + "/" + path;
		return path;
	}

	static void PrintScreen()
	{
		Console.WriteLine("== level " + Application.loadedLevelName);
		foreach (GameObject go in EngineHost.SceneObjects())
		{
			if (!go.active) continue;
			SpriteText text = go.GetComponent<SpriteText>();
			// Newlines become " | " so each text stays on one output line.
			if (text != null && text.Shown) Console.WriteLine(Path(go) + ": " + text.PlainText.Replace("\n", " | "));
			UISlider slider = go.GetComponent<UISlider>();
			if (slider != null && slider.renderer.enabled) Console.WriteLine(Path(go) + ": slider " + slider.Value.ToString("0.00", CultureInfo.InvariantCulture));
		}
		foreach (string label in GUI.LastFrameButtons) Console.WriteLine("gui: " + label);
	}
}
