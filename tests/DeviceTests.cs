using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static Setup;

// What a played level reports to analytics, the device modes, and automated level runs, on the example's layouts.
public class DeviceTests
{
	// A fresh profile and the example's scenes; analytics of a level an earlier test left open are closed and cleared.
	static void Boot()
	{
		Setup.Boot();
		AnalyticsTracker.StartLevel(new LevelData(), false);
		AnalyticsTracker.OnExitLevel();
		Analytics.gua.hits.Clear();
	}

	const string Label = "Level_0_" + Scenes.LEVELSIMPLEINTRO;

	static string Timing(string name, int value)
	{
		return "timing|" + Label + "|" + name + "|" + value + "|" + Label;
	}

	static void PlayLevel()
	{
		GameController.levelConfig = default(GameController.LevelConfig);
		SceneManager.LoadScene(Scenes.LEVELSIMPLEINTRO);
		EngineHost.Run(3f);
	}

	// A first attempt ends in a death, the retry is cut once and won: the exit reports the win with its retries, splits and deaths.
	[Fact]
	public void PlayedLevelReportsItsRetriesSplitsAndDeaths()
	{
		Boot();
		PlayLevel();
		ObjectRegistry.friendlyCritters[0].Die(WalkyDude.DeathType.Squished);
		EngineHost.Run(6f);
		Drag(new Vector2(0.5f, 3f), new Vector2(0.5f, -8f));
		GameController.instance.WinLevel();
		EngineHost.Run(5f);

		Assert.Contains("event|LevelProgress|" + Label + "||-1", Analytics.gua.hits);
		Assert.Contains(Timing("RetryCount", 1000), Analytics.gua.hits);
		Assert.Contains(Timing("NumSplits", 1000), Analytics.gua.hits);
		Assert.Contains(Timing("Death_Squished", 500), Analytics.gua.hits);
		Assert.Empty(EngineHost.Errors);
	}

	// On a phone the undo button shows a segment per cut; a cut past the split limit highlights it, shaking it more
	// the further the finger drags.
	[Fact]
	public void OnAPhoneTheUndoButtonCountsCutsAndRumblesAtTheLimit()
	{
		Boot();
		NativeServices.isDesktop = false;
		try {
			PlayLevel();
			UndoButton undo = GameController.instance.splitManager.input.undoButton;
			GameController.instance.splitManager.maxSplits = 1;
			Drag(new Vector2(0.5f, 3f), new Vector2(0.5f, -8f));
			Drag(new Vector2(5f, -6f), new Vector2(5f, -4f));
			Assert.Equal(Vector3.one, undo.segmentOne.transform.localScale);
			Drag(new Vector2(-3f, 3f), new Vector2(-3f, -8f), -1f);
			Assert.True(undo.highlightTime > 0f);
			Assert.True(undo.highlightVal > 1f);
			Input.SetMouseButton(0, false);
			EngineHost.Run(1f);
		}
		finally { NativeServices.isDesktop = true; }
		Assert.Empty(EngineHost.Errors);
	}

	// Leaving mid-level reports an abort, after which the next attempt counts as a fresh start; a replay of a completed level reports nothing.
	[Fact]
	public void AbortIsReportedFreshAndAReplayIsNotReported()
	{
		Boot();
		PlayLevel();
		GameController.instance.ExitLevel(() => { });
		Assert.Contains("event|LevelAbort|" + Label + "||-1", Analytics.gua.hits);
		Analytics.gua.hits.Clear();
		PlayLevel();
		GameController.instance.ExitLevel(() => { });
		Assert.Contains(Timing("RetryCount", 0), Analytics.gua.hits);
		Analytics.gua.hits.Clear();

		GameModel.instance.CompleteLevel("F1");
		PlayLevel();
		GameController.instance.WinLevel();
		EngineHost.Run(5f);
		Assert.DoesNotContain(Analytics.gua.hits, h => h.StartsWith("event|Level"));
	}

	// The settings panel over level select, as the player opens it.
	static void OpenSettings()
	{
		Play();
		Click("Settings", 1f);
	}

	// Battery saver switched on in the settings: the next level runs at 30 fps without the parts marked for it; the demo helpers stay off.
	[Fact]
	public void BatterySaverTakesEffectInTheNextLevel()
	{
		OpenSettings();
		GameModel.instance.BatterySaver = false;
		Click("BatterySaver", 1f);
		Assert.True(GameModel.instance.BatterySaver);
		Click("Close", 1f);
		SceneManager.LoadScene(Scenes.LEVELSIMPLEINTRO);
		BatterySaverDisabler[] disablers = new BatterySaverDisabler[2];
		DrunkMovement sway = null;
		RetailDemoUtil retail = null;
		DemoUtil demo = null;
		EngineHost.Frame();
		EngineHost.Build(() => {
			disablers[0] = Layouts.Make<BatterySaverDisabler>("Sparkles");
			disablers[0].gameObjectToDisable = disablers[0].gameObject;
			disablers[1] = Layouts.Make<BatterySaverDisabler>("Waves");
			disablers[1].componentToDisable = sway = disablers[1].gameObject.AddComponent<DrunkMovement>();
			retail = Layouts.Make<RetailDemoUtil>("RetailDemo");
			demo = Layouts.Make<DemoUtil>("Demo");
		});
		EngineHost.Run(1f);

		Assert.Equal(30, Application.targetFrameRate);
		Assert.False(disablers[0].gameObject.activeSelf);
		Assert.True(disablers[1].gameObject.activeSelf);
		Assert.False(sway.enabled);
		Assert.False(retail.gameObject.activeSelf);
		Assert.False(demo.enabled);
		Assert.Empty(EngineHost.Errors);
	}

	// A resolution step shows at once and applies after the delay; fullscreen toggles on its own.
	[Fact]
	public void ResolutionStepAppliesAfterTheDelay()
	{
		NativeServices.SetWindow(1920, 1080, true);
		OpenSettings();
		tk2dTextMesh label = UnityEngine.Object.FindObjectOfType<ResolutionSwitchControls>().resolutionTextMesh;
		Assert.Equal("1920 x 1080", label.text);
		Click("NextResolution", 0.5f);
		Assert.Equal("1280 x 720", label.text);
		Assert.Equal(1920, NativeServices.windowWidth);
		EngineHost.Run(1.5f);
		Assert.Equal(1280, NativeServices.windowWidth);
		Assert.True(NativeServices.fullscreen);

		Click("ToggleFullscreen", 0.5f);
		Assert.False(NativeServices.fullscreen);
		Assert.Equal(720, NativeServices.windowHeight);
		Assert.Empty(EngineHost.Errors);
	}

	// Critter 0 boxed in between two walls on the ground, watched by the given assertion.
	static void TrapACritter<T>() where T : MonoBehaviour
	{
		EngineHost.Build(() => {
			Layouts.Block("WallLeft", new Rect(4f, -5f, 0.4f, 3f));
			Layouts.Block("WallRight", new Rect(5.4f, -5f, 0.4f, 3f));
			Layouts.Make<T>("Assert");
		});
		Critter(4.9f, -4.5f);
	}

	static void RunWhileIn(string scene)
	{
		for (int i = 0; i < 600 && SceneManager.GetActiveScene().name == scene; i++) EngineHost.Frame();
	}

	// The runner plays its levels in turn: one whose critter gets stuck fails, one that wants a stuck critter passes, then it loops faster.
	[Fact]
	public void RunnerFailsAndPassesLevelsByTheirAssertionsAndLoops()
	{
		Boot();
		AutoTestRunner runner = null;
		EngineHost.Build(() => {
			runner = Layouts.Make<AutoTestRunner>("Runner");
			runner.scenes = new List<string> { Scenes.LEVELSIMPLEINTRO, Scenes.LEVELSIMPLEDOWN };
			runner.failedTests = new List<string>();
		});
		EngineHost.Frame();
		TrapACritter<AssertCrittersNotGetStuck>();
		RunWhileIn(Scenes.LEVELSIMPLEINTRO);
		Assert.Equal(new[] { Scenes.LEVELSIMPLEINTRO }, runner.failedTests);
		Assert.Equal(1, runner.testsFailed);
		Assert.Equal(Scenes.LEVELSIMPLEDOWN, SceneManager.GetActiveScene().name);

		TrapACritter<AssertCrittersGetStuck>();
		RunWhileIn(Scenes.LEVELSIMPLEDOWN);
		Assert.Equal(1, runner.testsPassed);
		Assert.Equal(1, runner.numLoops);
		Assert.Equal(Scenes.LEVELSIMPLEINTRO, SceneManager.GetActiveScene().name);
		EngineHost.Build(() => Layouts.Make<TestConfig>("TestConfig"));
		Assert.Equal(1.5f, Time.timeScale);
		Assert.Empty(EngineHost.Errors);
	}
}
