using UnityEngine;
using Xunit;
using static Setup;

// Level select on the example's layouts (Layouts: the level table's planets and links, the bonus and AR planets),
// loaded the ways the game loads them (the AR level: ARTests).
public class LevelSelectTests
{
	// Ends in the statuses the title's load to the furthest level shows for the same profile (FlowTests).
	[Fact]
	public void ProgressionDrawsTheLinkAndUnlocksTheNextMarker()
	{
		Boot();
		GameModel.instance.CompleteLevel("F1");
		GameModel.instance.CompleteLevel("F2");

		LevelSelectController.LoadForLevelProgression("F2");
		EngineHost.Run(0.5f);
		LevelMarkerConnector connector = Marker("F2").GetConnectorForLink(Marker("F3"));
		Assert.Equal(LevelMarker.Status.Locked, Marker("F3").status);
		Assert.Equal(0f, connector.Progress);
		Assert.False(LevelSelectController.instance.inputSystem.InputEnabled);

		EngineHost.Run(4f);
		Assert.Empty(EngineHost.Errors);
		Assert.Equal(LevelMarker.Status.Completed, Marker("F1").status);
		Assert.Equal(LevelMarker.Status.Completed, Marker("F2").status);
		Assert.Equal(LevelMarker.Status.Unlocked, Marker("F3").status);
		Assert.Equal(LevelMarker.Status.Locked, Marker("F4").status);
		Assert.Equal(LevelMarker.Status.Hidden, Marker("F5").status);
		Assert.True(Marker("F2").visuals.completedObject.activeSelf);
		Assert.Equal(1f, connector.Progress);
		Assert.Equal(0f, Marker("F3").GetConnectorForLink(Marker("F4")).Progress);
		Assert.Equal(1f, Marker("F3").visuals.OpenValue);
		Assert.True(LevelSelectController.instance.inputSystem.InputEnabled);
	}

	// Straight from the last level, before the credits (FlowTests goes through them).
	[Fact]
	public void BonusPlanetIsRevealedOnceTheLastLevelIsDone()
	{
		Boot();
		LevelSelectController.LoadToFurthestLevel();
		EngineHost.Run(2f);
		Assert.False(Marker("B1").planet.gameObject.activeSelf);
		Assert.Equal(LevelMarker.Status.Locked, Marker("B1").status);

		GameModel.instance.CompleteLevel(Globals.instance.LastLevel.levelID);
		LevelSelectController.LoadToFurthestLevel();
		EngineHost.Run(8f);

		Assert.Empty(EngineHost.Errors);
		Assert.True(Marker("B1").planet.gameObject.activeSelf);
		Assert.True(GameModel.instance.HasUnlockedBonusLevels);
		Assert.True(GameModel.instance.IsBonusPlanetRevealed(101));
		Assert.Equal(LevelMarker.Status.Unlocked, Marker("B1").status);
		Assert.Equal(LevelMarker.Status.Locked, Marker("B2").status);
	}

	// Escape on the map quits the game (on a desktop; iOS apps don't quit themselves).
	[Fact]
	public void EscapeOnTheMapQuitsTheGame()
	{
		Play();
		bool quit = false;
		System.Action onQuit = () => quit = true;
		Application.quitting += onQuit;
		try { Escape(); }
		finally { Application.quitting -= onQuit; }
		Assert.True(quit);
	}
}
