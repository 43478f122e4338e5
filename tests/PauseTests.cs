using UnityEngine;
using Xunit;
using static Setup;

// The pause screen over the example's shared level: what FlowTests' restart/exit path leaves out.
public class PauseTests
{
	[Fact]
	public void ResumeRestoresTimeInputAndThePauseButton()
	{
		Play("F1");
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
		Play("F1");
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

	// Escape on the bridge and in the credits pauses (or leaves) and a second one lets time run again, without error.
	[Theory]
	[InlineData(Scenes.SHIPBRIDGE)]
	[InlineData(Scenes.CREDITS)]
	public void EscapeOutsideALevelPausesAndResumes(string scene)
	{
		Load(scene, 1f);
		Escape();
		Escape();
		Assert.Equal(1f, Time.timeScale);
		Assert.Empty(EngineHost.Errors);
	}

	// The hidden toggles switch the handle side (and the slide side); a downward swipe then keeps its bottom end as the start.
	[Fact]
	public void ControlsToggleMovesTheHandleToTheOtherSide()
	{
		Play("F1");
		try {
			Click("Pause", 1f);
			UnityEngine.Object.FindObjectOfType<PauseScreen>().ShowHiddenStuff();
			Click("Controls", 0.2f);
			Click("SingleHandle", 0.2f);
			Assert.True(Globals.instance.handleOnOtherSide);
			Assert.True(Globals.instance.slideOtherSide);
			Click("Resume", 1f);

			Drag(new Vector2(0.5f, 3f), new Vector2(0.5f, -8f), 0.05f);
			EngineHost.Run(1f);
			SplitData split = GameController.instance.splitManager.CurrentSplit;
			Assert.True(split.start.y < split.end.y);
			Assert.Empty(EngineHost.Errors);
		} finally {
			Globals.instance.handleOnOtherSide = Globals.instance.slideOtherSide = false;
		}
	}
}
