// The engine's part: loads the first scene, turns typed commands into input and frames, and prints what the screen shows.
using System;
using System.Globalization;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

static class Program
{
	/// <summary>
	/// Invariant culture, so "0.5" parses and coordinates print with a dot whatever the machine's
	/// locale.
	/// </summary>
	static readonly CultureInfo C = CultureInfo.InvariantCulture;
	/// <summary>
	/// Holds the real console once Console.Out is nulled, so only what is written here reaches the
	/// user.
	/// </summary>
	static TextWriter screen;

	static void Main()
	{
		// The game's log goes nowhere, as a player's screen does not show it; the engine's errors are listed after each command.
		screen = Console.Out;
		Console.SetOut(TextWriter.Null);
		// A fresh, uniquely named temp folder per run, so each session starts from an empty
		// profile folder.
		Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "example-profile-" + Guid.NewGuid().ToString("N"));
		Layouts.RegisterAll();
		SceneManager.LoadScene(Scenes.TITLE);
		EngineHost.Frame();
		bool quit = false;
		// The flag is only checked before each read, so a quit from the game ends the loop after
		// the current command.
		Application.quitting += () => quit = true;
		string line;
		int reported = 0;
		while (!quit && (line = Console.ReadLine()) != null) {
			// Repeated or trailing spaces give no empty words, so "press  10 20 " still yields
			// three.
			string[] a = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
			if (a.Length == 0 || a[0].StartsWith("#")) continue;
			screen.WriteLine("> " + line);
			switch (a[0]) {
			case "press": case "move": case "release":
				// The pointer moves only when both x and y follow; a bare "release" lets go
				// wherever the pointer already is.
				if (a.Length > 2) Input.SetMousePosition(new Vector3(float.Parse(a[1], C), float.Parse(a[2], C)));
				// "move" leaves the button as it is, so a drag is press, then moves, then release.
				if (a[0] != "move") Input.SetMouseButton(0, a[0] == "press");
				EngineHost.Run(0.05f);
				break;
			case "key":
				// Matched case-insensitively, so "key space" gives KeyCode.Space.
				var key = Enum.Parse<KeyCode>(a[1], true);
				Input.SetKey(key, true);
				// The key is held for one 0.05 s run and released for another, so the game sees
				// both the down and the up frame.
				EngineHost.Run(0.05f);
				Input.SetKey(key, false);
				EngineHost.Run(0.05f);
				break;
			case "wait": EngineHost.Run(float.Parse(a[1], C)); break;
			case "show": Show(); break;
			case "quit": return;
			default: screen.WriteLine("commands: press x y | move x y | release [x y] | key name | wait seconds | show | quit"); break;
			}
			// Only errors since the last report are printed, each distinct one once and by its
			// first line.
			var seen = new System.Collections.Generic.HashSet<string>();
			foreach (Exception e in EngineHost.Errors.GetRange(reported, EngineHost.Errors.Count - reported))
				if (seen.Add(e.ToString())) screen.WriteLine("error: " + e.ToString().Split('\n')[0]);
			reported = EngineHost.Errors.Count;
		}
		if (quit) screen.WriteLine("the game quit");
	}

	/// <summary>
	/// Rounded screen pixels through the given camera, e.g. "(312,140)".
	/// </summary>
	static string At(Camera cam, Vector3 p)
	{
		Vector3 s = cam.WorldToScreenPoint(p);
		return string.Format(C, "({0:0},{1:0})", s.x, s.y);
	}

	static void Show()
	{
		screen.WriteLine("scene " + SceneManager.GetActiveScene().name + (TransitionCard.isRunning ? " (transition card)" : ""));
		var game = GameController.instance;
		if (game != null && game.spaceship != null)
			screen.WriteLine(string.Format("level {0}{3}: {1}/{2} critters home", game.winning ? "won" : game.losing ? "lost" : game.isPaused ? "paused" : "playing", game.numCrittersHome, game.numCritters, ARController.IsARMode ? " in AR" : ""));
		foreach (tk2dUIItem item in UnityEngine.Object.FindObjectsOfType<tk2dUIItem>()) {
			Vector3 s = Layouts.ScreenPosition(item);
			var marker = item.GetComponent<LevelMarker>();
			var sprite = item.GetComponent<tk2dSprite>();
			var box = item.GetComponent<Collider2D>();
			// Skips buttons a player could not see or tap: off screen, behind the camera,
			// disabled, zero-scaled, transparent or a hidden level marker.
			if (s.x < 0 || s.y < 0 || s.x > Screen.width || s.y > Screen.height || s.z < 0 || !item.enabled || !box.enabled || item.transform.lossyScale.x == 0f
				|| sprite.Alpha == 0f || marker != null && marker.status == LevelMarker.Status.Hidden) continue;
			screen.WriteLine(string.Format(C, "button {0} ({1:0},{2:0})", item.name, s.x, s.y) + (marker != null ? " " + marker.status : ""));
		}
		if (game == null) return;
		foreach (WalkyDude dude in ObjectRegistry.allCritters) {
			// Dead and home win over the state, whose class name loses "Critter" and "State" and
			// is lowercased, e.g. CritterWalkState prints "walk".
			string state = dude.isDead ? "dead" : dude.reachedExit ? "home" : dude.currentState == null ? "-" : dude.currentState.GetType().Name.Replace("Critter", "").Replace("State", "").ToLower();
			screen.WriteLine("critter " + dude.name + " " + state + " " + At(game.gameCamera, dude.transform.position));
		}
		for (int i = 0; i < game.splitManager.NumSplits; i++) {
			SplitData split = game.splitManager.GetSplit(i);
			screen.WriteLine(string.Format(C, "split {0}-{1} shifted {2:0.0}{3}", At(game.gameCamera, split.start), At(game.gameCamera, split.end), split.ShiftDistance, split.locked ? " locked" : ""));
		}
	}
}
