using UnityEngine;
using UnityEngine.XR.iOS;
using Xunit;

// Level select and the AR level on the example's layouts (Layouts: the level table's planets and links, the bonus
// and AR planets, the AR system prefab), loaded the ways the game loads them.
public class LevelSelectTests
{
	static LevelMarker Marker(string levelID)
	{
		return LevelSelectController.instance.GetMarkerByID(levelID);
	}

	// Ends in the statuses the title's load to the furthest level shows for the same profile (FlowTests).
	[Fact]
	public void ProgressionDrawsTheLinkAndUnlocksTheNextMarker()
	{
		CritterTests.Boot();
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
		CritterTests.Boot();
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

	// An ARKit pose/hit transform: ARKit's right-handed axes, the way UnityARMatrixOps reads them back.
	static Matrix4x4 ARKitPose(Vector3 position, Vector3 forward, Vector3 up)
	{
		var m = Matrix4x4.identity;
		m[0, 3] = position.x; m[1, 3] = position.y; m[2, 3] = -position.z;
		m[0, 2] = -forward.x; m[1, 2] = -forward.y; m[2, 2] = forward.z;
		m[0, 1] = up.x; m[1, 1] = up.y; m[2, 1] = -up.z;
		return m;
	}

	[Fact]
	public void ARBoxDropsAndSettlesOnTheDetectedFloor()
	{
		CritterTests.Boot();
		UnityARSessionNativeInterface.HostReset();
		GameModel.instance.ARMode = true;
		GameController.PlayLevel(Globals.instance.GetLevelDataByID("A1"));
		var session = UnityARSessionNativeInterface.GetARSessionNativeInterface();
		// The phone looks 50 degrees down at a floor plane 0.8 m below it.
		session.cameraPose = ARKitPose(Vector3.zero, new Vector3(0f, -0.766f, 0.643f), new Vector3(0f, 0.643f, 0.766f));
		var floorPoint = new Vector3(0f, -0.8f, 0.67f);
		session.hitResults.Add(new ARHitTestResult { type = ARHitTestResultType.ARHitTestResultTypeExistingPlaneUsingExtent, anchorIdentifier = "floor", distance = 1.0, worldTransform = ARKitPose(floorPoint, Vector3.forward, Vector3.up) });
		EngineHost.Frame();
		session.HostSetTracking(ARTrackingState.ARTrackingStateNormal, ARTrackingStateReason.ARTrackingStateReasonNone);
		EngineHost.Run(7f);
		ARController ar = GameController.instance.arController;
		Assert.False(ar.targetFinder.IsMidairTarget);

		// The player taps Play.
		Input.SetMousePosition(Layouts.ScreenPosition(ar.playButton.GetComponent<tk2dUIItem>()));
		Input.SetMouseButton(0, true);
		EngineHost.Frame();
		Input.SetMouseButton(0, false);
		EngineHost.Run(0.4f);
		Assert.True(ar.floordropBox.isDropping);
		Assert.True(ar.scaleLink.arTarget.position.y > floorPoint.y + 0.01f);
		EngineHost.Run(3f);

		Assert.Empty(EngineHost.Errors);
		Assert.True(ar.boxIsSettled);
		Assert.False(ar.floordropBox.isDropping);
		Assert.Equal(floorPoint.y, ar.scaleLink.arTarget.position.y, 2);
	}
}
