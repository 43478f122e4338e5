using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The engine stand-in's world is static: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Setup and the player's hand shared by the tests (files take it with `using static Setup;`).
static class Setup
{
	internal const float Tick = 1f / 60f;

	// A fresh profile with the given levels done, the statics earlier tests leave set cleared, the example's scenes and assets.
	internal static void Boot(params string[] completed)
	{
		EngineHost.Reset();
		ObjectRegistry.Cleanup();
		TransitionCard.isRunning = SettingsScreen.isOpen = false;
		GameController.levelConfig = default(GameController.LevelConfig);
		Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
		GameModel.instance.Init();
		GameModel.instance.ARMode = false;
		foreach (string id in completed) GameModel.instance.CompleteLevel(id);
		Layouts.RegisterAll();
	}

	// Boot, then the scene loaded and run for the given time; by default the first level's, the shared level (ledge top
	// y = -3 from x = -14 to 1, ground top y = -5 from x = -2 to 14, critters walking right on the ledge).
	internal static void Load(string scene = Scenes.LEVELSIMPLEINTRO, float seconds = Tick, params string[] completed)
	{
		Boot(completed);
		SceneManager.LoadScene(scene);
		EngineHost.Run(seconds);
	}

	// From the title, a tap on Start opens level select, then one on the level's marker (if given) plays it.
	internal static void Play(string levelID = null, params string[] completed)
	{
		Load(Scenes.TITLE, 1f, completed);
		Click("Start", 6f);
		if (levelID != null) Click(levelID, 8f);
	}

	// Boot, then the example's world (its camera left where it is) with what add lays out, after one frame.
	internal static GameController World(Action add)
	{
		Boot();
		GameController game = null;
		EngineHost.Build(() => {
			game = Layouts.World();
			game.enableCameraControllerOnStartup = false;
			add();
		});
		EngineHost.Frame();
		return game;
	}

	internal static void Click(string name, float thenRun)
	{
		Click(Array.Find(UnityEngine.Object.FindObjectsOfType<tk2dUIItem>(), i => i.name == name), thenRun);
	}

	internal static void Click(tk2dUIItem item, float thenRun = Tick)
	{
		Input.SetMousePosition(Layouts.ScreenPosition(item));
		Input.SetMouseButton(0, true);
		EngineHost.Frame();
		Input.SetMouseButton(0, false);
		EngineHost.Run(thenRun);
	}

	// Escape pressed for a frame, then a second run.
	internal static void Escape()
	{
		Input.SetKey(KeyCode.Escape, true);
		EngineHost.Frame();
		Input.SetKey(KeyCode.Escape, false);
		EngineHost.Run(1f);
	}

	// The mouse pressed at from and moved to to in ten steps of the given time, then let go and thenRun run (held if < 0).
	internal static void Drag(Vector2 from, Vector2 to, float thenRun = 1f, float step = 0.05f)
	{
		Camera cam = GameController.instance.gameCamera;
		Input.SetMouseButton(0, true);
		for (int i = 0; i <= 10; i++) {
			Input.SetMousePosition(cam.WorldToScreenPoint(Vector2.Lerp(from, to, i / 10f)));
			EngineHost.Run(step);
		}
		if (thenRun < 0) return;
		Input.SetMouseButton(0, false);
		EngineHost.Run(thenRun);
	}

	internal static LevelMarker Marker(string levelID)
	{
		return LevelSelectController.instance.GetMarkerByID(levelID);
	}

	// One of the level's critters, moved to (x, y).
	internal static WalkyDude Critter(float x, float y)
	{
		WalkyDude dude = ObjectRegistry.friendlyCritters[0];
		dude.body.position = new Vector2(x, y);
		return dude;
	}

	// One more critter like the level's at p; inside EngineHost.Build, so it can be set up before its Awake.
	internal static WalkyDude NewCritter(Vector3 p)
	{
		Layouts.Critters(1, p);
		return Array.Find(UnityEngine.Object.FindObjectsOfType<WalkyDude>(), d => !ObjectRegistry.allCritters.Contains(d));
	}

	// A rope from its anchor to another, or hanging, with soft springs.
	internal static Rope SoftRope(Vector3 from, Transform to, int segments = 10)
	{
		var rope = Layouts.Make<Rope>("Rope");
		rope.transform.position = from;
		rope.oppositeAnchor = to;
		rope.numSegments = segments;
		rope.settings = SoftSettings();
		return rope;
	}

	// Rope settings stable at the 0.02 s step (the stock spring constant is too stiff for it: see RopeSettings).
	internal static RopeSettings SoftSettings()
	{
		var settings = ScriptableObject.CreateInstance<RopeSettings>();
		settings.springConstant = 100f;
		settings.springLength = 0.5f;
		return settings;
	}
}
