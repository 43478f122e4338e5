using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The pause screen over the example's shared level: what FlowTests' restart/exit path leaves out.
public class PauseTests
{
	static void PlayFirstLevel()
	{
		EngineHost.Reset();
		TransitionCard.isRunning = false;
		Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "pause-tests", Guid.NewGuid().ToString("N"));
		GameModel.instance.Init();
		GameModel.instance.ARMode = false;
		Layouts.RegisterAll();
		SceneManager.LoadScene(Scenes.TITLE);
		EngineHost.Run(1f);
		Click("Start", 6f);
		Click(Globals.instance.FirstLevel.levelID, 8f);
	}

	static void Click(string name, float thenRun)
	{
		tk2dUIItem item = Array.Find(UnityEngine.Object.FindObjectsOfType<tk2dUIItem>(), i => i.name == name);
		Input.SetMousePosition(Layouts.ScreenPosition(item));
		Input.SetMouseButton(0, true);
		EngineHost.Frame();
		Input.SetMouseButton(0, false);
		EngineHost.Run(thenRun);
	}

	static void Escape()
	{
		Input.SetKey(KeyCode.Escape, true);
		EngineHost.Frame();
		Input.SetKey(KeyCode.Escape, false);
		EngineHost.Run(1f);
	}

	[Fact]
	public void ResumeRestoresTimeInputAndThePauseButton()
	{
		PlayFirstLevel();
		GameController game = GameController.instance;
		WalkyDude critter = ObjectRegistry.friendlyCritters[0];
		Click("Pause", 1f);
		PauseScreen screen = UnityEngine.Object.FindObjectOfType<PauseScreen>();
		Vector3 frozen = critter.transform.position;
		EngineHost.Run(1f);
		Assert.Equal(frozen, critter.transform.position);
		Assert.False(game.inputSystem.InputEnabled);
		Assert.False(game.pauseButton.GetComponent<Collider2D>().enabled);

		Click("Resume", 1f);
		Assert.False(game.isPaused);
		Assert.Equal(1f, Time.timeScale);
		Assert.True(game.inputSystem.InputEnabled);
		Assert.True(game.pauseButton.GetComponent<Collider2D>().enabled);
		Assert.False(screen.gameObject.activeSelf);
		Assert.NotEqual(frozen, critter.transform.position);
		Assert.Empty(EngineHost.Errors);
	}

	// Escape pauses and resumes too; a second opening reuses the closed screen, which must close again.
	[Fact]
	public void EscapeReopensAndClosesTheSameScreen()
	{
		PlayFirstLevel();
		Escape();
		PauseScreen screen = UnityEngine.Object.FindObjectOfType<PauseScreen>();
		Escape();
		Assert.False(screen.gameObject.activeSelf);
		Escape();
		Assert.True(GameController.instance.isPaused);
		Assert.Same(screen, UnityEngine.Object.FindObjectOfType<PauseScreen>());
		Escape();
		Assert.Equal(1f, Time.timeScale);
		Assert.False(screen.gameObject.activeSelf);
		Assert.Empty(EngineHost.Errors);
	}

	// The hidden toggles switch the handle side (and the slide side); a downward swipe then keeps its bottom end as the start.
	[Fact]
	public void ControlsToggleMovesTheHandleToTheOtherSide()
	{
		PlayFirstLevel();
		try {
			Click("Pause", 1f);
			UnityEngine.Object.FindObjectOfType<PauseScreen>().ShowHiddenStuff();
			Click("Controls", 0.2f);
			Click("SingleHandle", 0.2f);
			Assert.True(Globals.instance.handleOnOtherSide);
			Assert.True(Globals.instance.slideOtherSide);
			Click("Resume", 1f);

			Camera cam = GameController.instance.gameCamera;
			for (int i = 0; i <= 11; i++) {
				Input.SetMousePosition(cam.WorldToScreenPoint(Vector2.Lerp(new Vector2(0.5f, 3f), new Vector2(0.5f, -8f), i / 10f)));
				Input.SetMouseButton(0, i <= 10);
				EngineHost.Run(0.05f);
			}
			EngineHost.Run(1f);
			SplitData split = GameController.instance.splitManager.CurrentSplit;
			Assert.True(split.start.y < split.end.y);
			Assert.Empty(EngineHost.Errors);
		} finally {
			Globals.instance.handleOnOtherSide = Globals.instance.slideOtherSide = false;
		}
	}
}
