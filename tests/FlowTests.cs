/*
 * Drives the scene flow end to end through the Setup helpers. Load brings up a scene. Play starts
 * the given level, or the level select when none or null is given, with the later IDs already
 * completed. Click presses a named button and runs the given seconds, and Drag makes a cut and a
 * slide. Each test then checks the active scene, the level markers' status and the singletons'
 * state, and most end by asserting that the engine host logged no errors.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static Setup;

// The scene flow on the example's layouts, from the title on, driven by clicks where the player clicks.
public class FlowTests
{
	[Fact]
	public void TitleTapOpensLevelSelectOnTheGameStart()
	{
		// The title runs for 1 s. A critter's x is sampled, and one more second must show it
		// walking and moved.
		Load(Scenes.TITLE, 1f);
		Assert.True(GameController.instance.isTitle);
		var critter = ObjectRegistry.friendlyCritters[0];
		float x = critter.xform.position.x;
		EngineHost.Run(1f);
		Assert.Equal(critter.walkState, critter.currentState);
		Assert.NotEqual(x, critter.xform.position.x);
		// The Start click is given 6 s to cover the switch into the level select.
		Click("Start", 6f);

		Assert.Equal(Scenes.LEVEL_SELECT, SceneManager.GetActiveScene().name);
		// On a fresh start only the first level is open: F1 is unlocked and F2 is still locked.
		Assert.Equal(LevelMarker.Status.Unlocked, Marker("F1").status);
		Assert.Equal(LevelMarker.Status.Locked, Marker("F2").status);
		Assert.True(LevelSelectController.instance.inputSystem.InputEnabled);
		Assert.Empty(EngineHost.Errors);
	}

	[Fact]
	public void ReturningPlayerLandsAtTheFurthestLevel()
	{
		// No level is played. F1 and F2 are completed, so the select screen shows F2 completed and
		// F3 unlocked.
		Play(null, "F1", "F2");

		Assert.Equal(Scenes.LEVEL_SELECT, SceneManager.GetActiveScene().name);
		Assert.Equal(LevelMarker.Status.Unlocked, Marker("F3").status);
		Assert.Equal(LevelMarker.Status.Completed, Marker("F2").status);
	}

	[Fact]
	public void MarkerPlaysItsLevel()
	{
		Play("F1");

		Assert.Equal(Scenes.LEVELSIMPLEINTRO, SceneManager.GetActiveScene().name);
		Assert.Equal("F1", GameController.levelConfig.levelID);
		// The F1 layout has three critters, all walking once the level is up.
		Assert.Equal(3, GameController.instance.numCritters);
		Assert.All(ObjectRegistry.friendlyCritters, c => Assert.Same(c.walkState, c.currentState));
		Assert.False(GameModel.instance.ARMode);
		Assert.Empty(EngineHost.Errors);
	}

	[Fact]
	public void CutAndSlideBringsTheCrittersHomeAndWinAdvancesToTheNextLevel()
	{
		Play("F1");
		// The first drag cuts vertically at x = 0.5 from y = 3 down to -8. The second drags 2
		// units up at x = 5, which the split records as a shift distance of 2, checked to two
		// decimals.
		Drag(new Vector2(0.5f, 3f), new Vector2(0.5f, -8f));
		Drag(new Vector2(5f, -6f), new Vector2(5f, -4f));
		Assert.Equal(2f, GameController.instance.splitManager.CurrentSplit.ShiftDistance, 2);
		// 25 s lets the critters walk home after the slide. The win records F1 and loads F2's
		// scene.
		EngineHost.Run(25f);

		Assert.True(GameModel.instance.HasCompletedLevel("F1"));
		Assert.Equal(Scenes.LEVELSIMPLEDOWN, SceneManager.GetActiveScene().name);
		Assert.Equal("F2", GameController.levelConfig.levelID);
		Assert.Empty(EngineHost.Errors);
	}

	[Fact]
	public void WonLastLevelOfAPlanetShowsTheLinkToTheNextPlanet()
	{
		// F7 is played with F1 to F6 completed. The 15 s after the win covers the return to the
		// level select, where the connector from F7 to D1 must have reached full progress.
		Play("F7", "F1", "F2", "F3", "F4", "F5", "F6");
		GameController.instance.WinLevel();
		EngineHost.Run(15f);

		Assert.Equal(Scenes.LEVEL_SELECT, SceneManager.GetActiveScene().name);
		Assert.Equal(LevelMarker.Status.Completed, Marker("F7").status);
		Assert.Equal(LevelMarker.Status.Unlocked, Marker("D1").status);
		Assert.Equal(1f, Marker("F7").GetConnectorForLink(Marker("D1")).Progress);
		Assert.Empty(EngineHost.Errors);
	}

	[Fact]
	public void DeadCritterRestartsTheLevel()
	{
		Play("F1");
		GameController first = GameController.instance;
		// One death is enough. After 1 s the controller is losing, and 4 s later a new controller
		// has reloaded the same scene as a retry, with all three critters alive and F1 still not
		// completed.
		ObjectRegistry.friendlyCritters[0].Die(WalkyDude.DeathType.DeathArea);
		EngineHost.Run(1f);
		Assert.True(first.losing);
		EngineHost.Run(4f);

		Assert.NotSame(first, GameController.instance);
		Assert.Equal(Scenes.LEVELSIMPLEINTRO, SceneManager.GetActiveScene().name);
		Assert.True(GameController.instance.IsRetry);
		Assert.Equal(3, ObjectRegistry.friendlyCritters.Count);
		Assert.DoesNotContain(ObjectRegistry.friendlyCritters, c => c.isDead);
		Assert.False(GameModel.instance.HasCompletedLevel("F1"));
	}

	[Fact]
	public void PauseScreenRestartsTheLevelAndExitsToLevelSelect()
	{
		Play("F1");
		GameController first = GameController.instance;
		// Pausing sets the time scale to 0. Restart must bring it back to 1 on the new controller,
		// or the retried level would stay frozen.
		Click("Pause", 1f);
		Assert.True(first.isPaused);
		Assert.Equal(0f, Time.timeScale);
		Click("Restart", 4f);

		Assert.NotSame(first, GameController.instance);
		Assert.True(GameController.instance.IsRetry);
		Assert.Equal(1f, Time.timeScale);

		// 3 s lets the restarted level settle before pausing again. The exit must leave the level
		// select taking input and with the death ray hidden, unlike the game's end.
		EngineHost.Run(3f);
		Click("Pause", 1f);
		Click("Exit", 5f);
		Assert.Equal(Scenes.LEVEL_SELECT, SceneManager.GetActiveScene().name);
		Assert.Equal(LevelMarker.Status.Unlocked, Marker("F1").status);
		Assert.True(LevelSelectController.instance.inputSystem.InputEnabled);
		Assert.False(LevelSelectController.instance.introSequence.deathRay.activeSelf);
		Assert.Empty(EngineHost.Errors);
	}

	[Fact]
	public void LastLevelEndsInTheEndingThenCreditsThenTheBonusPlanets()
	{
		LevelData last = Globals.instance.LastLevel;
		// The last main level is played with every other main level already completed.
		Play(last.levelID, Globals.instance.levelData.FindAll(l => l.type == LevelData.LevelType.Main && l != last).ConvertAll(l => l.levelID).ToArray());
		GameController.instance.WinLevel();
		// At 7 s the level select shows the death ray. 4 s later the credits come up flagged as
		// the game's end. After their 32 s run, bonus planet 101 is revealed and its B1 marker is
		// shown and unlocked.
		EngineHost.Run(7f);
		Assert.Equal(Scenes.LEVEL_SELECT, SceneManager.GetActiveScene().name);
		Assert.True(LevelSelectController.instance.introSequence.deathRay.activeSelf);
		EngineHost.Run(4f);

		Assert.Equal(Scenes.CREDITS, SceneManager.GetActiveScene().name);
		Assert.True(CreditsController.isGameEnd);
		EngineHost.Run(32f);

		Assert.Equal(Scenes.LEVEL_SELECT, SceneManager.GetActiveScene().name);
		Assert.True(GameModel.instance.HasWatchedCredits);
		Assert.True(GameModel.instance.HasUnlockedBonusLevels);
		Assert.True(GameModel.instance.IsBonusPlanetRevealed(101));
		Assert.True(Marker("B1").planet.gameObject.activeSelf);
		Assert.Equal(LevelMarker.Status.Unlocked, Marker("B1").status);
		Assert.Empty(EngineHost.Errors);
	}

	[Fact]
	public void SettingsCreditsAndBack()
	{
		// Credits reached from Settings are not the game's end, and Back returns to the level
		// select.
		Play();
		Click("Settings", 1f);
		Click("Credits", 3f);
		Assert.Equal(Scenes.CREDITS, SceneManager.GetActiveScene().name);
		Assert.False(CreditsController.isGameEnd);

		Click("Back", 4f);
		Assert.Equal(Scenes.LEVEL_SELECT, SceneManager.GetActiveScene().name);
		Assert.Empty(EngineHost.Errors);
	}

	[Fact]
	public void MothershipBoardsTheBridgeAndBackReturnsToIt()
	{
		Play();
		Click("Mothership", 4f);
		Assert.Equal(Scenes.SHIPBRIDGE, SceneManager.GetActiveScene().name);

		Click("Back", 4f);
		Assert.Equal(Scenes.LEVEL_SELECT, SceneManager.GetActiveScene().name);
		// Back from the bridge, the map camera is centred on the mothership in x and y. The
		// Vector2 casts leave z out of the comparison.
		Vector3 camera = LevelSelectController.instance.cameraController.xform.position;
		Vector3 ship = LevelSelectController.instance.mothership.transform.position;
		Assert.Equal((Vector2)ship, (Vector2)camera);
		Assert.Empty(EngineHost.Errors);
	}

	// The AR button zooms to the AR planet and its close button back to where the map was; entered again, the
	// planet's marker plays its level in AR mode.
	[Fact]
	public void ARPlanetMarkerPlaysItsLevelInARMode()
	{
		Play();
		// The camera position before AR is kept so the close button can be checked to return
		// exactly there.
		Vector3 map = LevelSelectController.instance.cameraController.xform.position;
		Click("AREnter", 3f);
		Assert.NotEqual(map, LevelSelectController.instance.cameraController.xform.position);
		Click("ARClose", 2f);
		Assert.Equal(map, LevelSelectController.instance.cameraController.xform.position);
		Click("AREnter", 3f);
		// The A1 marker is clicked with 6 s to load its level.
		Click("A1", 6f);

		Assert.Equal(Scenes.LEVELARSIMPLE, SceneManager.GetActiveScene().name);
		Assert.True(GameModel.instance.ARMode);
		Assert.True(ARController.IsARMode);
		Assert.Empty(EngineHost.Errors);
	}
}
