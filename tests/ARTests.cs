using System.Reflection;
using UnityEngine;
using UnityEngine.XR.iOS;
using Xunit;
using static Setup;

// AR mode on the example's layouts (Layouts: the AR system prefab over the shared level), entered from level select's
// AR button and the AR planet's first marker; the phone's pose, the floor it finds and its tracking are the ARKit
// stand-in's host state, set where the device would report them.
public class ARTests
{
	static readonly Vector3 Floor = new Vector3(0f, -0.8f, 0.67f);
	static UnityARSessionNativeInterface session;

	// An ARKit pose/hit transform: ARKit's right-handed axes, the way UnityARMatrixOps reads them back.
	static Matrix4x4 Pose(Vector3 position, Vector3 forward, Vector3 up = default)
	{
		if (up == default) up = Vector3.up;
		var m = Matrix4x4.identity;
		m[0, 3] = position.x; m[1, 3] = position.y; m[2, 3] = -position.z;
		m[0, 2] = -forward.x; m[1, 2] = -forward.y; m[2, 2] = forward.z;
		m[0, 1] = up.x; m[1, 1] = up.y; m[2, 1] = -up.z;
		return m;
	}

	// The AR level running, its session tracking a floor 0.8 m below the phone, which looks 50 degrees down at it
	// (or straight ahead), until the Play button shows.
	static ARController Enter(bool lookAhead = false)
	{
		UnityARSessionNativeInterface.HostReset();
		Play();
		// A fresh app: no box placement kept from an earlier test's level.
		typeof(ARController).GetField("hasStoredState", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
		Click("AREnter", 2f);
		Click("A1", 3f);
		session = UnityARSessionNativeInterface.GetARSessionNativeInterface();
		session.cameraPose = lookAhead ? Pose(Vector3.zero, Vector3.forward) : Pose(Vector3.zero, new Vector3(0f, -0.766f, 0.643f), new Vector3(0f, 0.643f, 0.766f));
		var floor = Pose(Floor, Vector3.forward);
		session.hitResults.Add(new ARHitTestResult { type = ARHitTestResultType.ARHitTestResultTypeExistingPlaneUsingExtent, anchorIdentifier = "floor", worldTransform = floor });
		session.HostSetTracking(ARTrackingState.ARTrackingStateNormal, ARTrackingStateReason.ARTrackingStateReasonNone);
		EngineHost.Run(7f);
		return GameController.instance.arController;
	}

	static void PressPlay(ARController ar, float thenRun)
	{
		Assert.Equal(Vector3.one, ar.playButton.transform.localScale);
		Click(ar.playButton.GetComponent<tk2dUIItem>(), thenRun);
	}

	static WalkyDude Lead => ObjectRegistry.friendlyCritters[2];

	[Fact]
	public void PlayDropsTheBoxOnTheFloorAndTheLevelStartsInIt()
	{
		ARController ar = Enter();
		Assert.False(ar.targetFinder.IsMidairTarget);
		Assert.False(ar.WorldCamera.enabled);
		Assert.IsType<CritterLevelStartState>(Lead.currentState);

		PressPlay(ar, 0.1f);
		Assert.True(ar.floordropBox.isDropping);
		Assert.True(ar.scaleLink.arTarget.position.y > Floor.y + 0.01f);
		Assert.False(ar.boxIsSettled);
		Assert.IsType<CritterLevelStartState>(Lead.currentState);
		EngineHost.Run(5f);

		Assert.Empty(EngineHost.Errors);
		Assert.True(ar.boxIsSettled);
		Assert.Equal(Floor.y, ar.scaleLink.arTarget.position.y, 2);
		Assert.True(ar.WorldCamera.enabled);
		Assert.Equal(1f, ar.boxManager.floorAO.Alpha, 2);
		Assert.False(ar.boxManager.leftWire.gameObject.activeSelf);
		Assert.Equal(PortalManager.PortalState.OutsideFront, ar.portalManager.portalState);
		Assert.True(GameController.instance.spaceship.exitArea.enabled);
		Assert.True(GameController.instance.inputSystem.InputEnabled);
		Assert.IsType<CritterWalkState>(Lead.currentState);
		Assert.True(Lead.xform.position.x > -9f);
	}

	// Frames light the scene by their light estimate, and a floor plane found 5 cm above the box's target, before
	// the box is placed, starts the target's snap onto it.
	[Fact]
	public void FramesSetTheAmbientLightAndAPlaneAnchorSnapsTheTarget()
	{
		ARController ar = Enter();
		session.HostFrame(250f);
		Assert.Equal(Color.Lerp(Color.black, Color.white, 0.5f), RenderSettings.ambientLight);

		FieldInfo snap = typeof(TargetFinder).GetField("anchorTween", BindingFlags.NonPublic | BindingFlags.Instance);
		Assert.Null(snap.GetValue(ar.targetFinder));
		Vector3 target = ar.scaleLink.arTarget.position + new Vector3(0f, 0.05f, 0f);
		session.HostAnchor(new ARPlaneAnchor { identifier = "plane", extent = new Vector3(2f, 0f, 2f), transform = Pose(target, Vector3.forward) }, true);
		Assert.NotNull(snap.GetValue(ar.targetFinder));
		Assert.Empty(EngineHost.Errors);
	}

	// A failed session turns the views black; the app's next focus restarts the level.
	[Fact]
	public void ASessionFailureRestartsTheLevelOnTheNextFocus()
	{
		ARController ar = Enter();
		session.HostFail("camera unavailable");
		Assert.Equal(Color.black, ar.WorldCamera.backgroundColor);
		EngineHost.Focus(true);
		EngineHost.Run(3f);
		Assert.NotSame(ar, GameController.instance.arController);
		Assert.Empty(EngineHost.Errors);
	}

	// With the phone looking ahead, away from the floor, the box drops into the air and hangs there on two wires.
	[Fact]
	public void LookingAwayFromTheFloorHangsTheBoxInMidair()
	{
		ARController ar = Enter(true);
		Assert.True(ar.targetFinder.IsMidairTarget);
		Vector3 target = ar.targetFinder.focusPlane.position;
		PressPlay(ar, 0.2f);
		Assert.True(ar.airdropBox.cube.transform.position.y > target.y + 0.15f);
		EngineHost.Run(4f);

		Assert.Empty(EngineHost.Errors);
		Assert.True(ar.boxIsSettled);
		Assert.False(ar.floordropBox.gameObject.activeSelf);
		Assert.True(ar.boxManager.leftWire.gameObject.activeSelf);
		Assert.False(ar.boxManager.floorAO.gameObject.activeSelf);
		Assert.InRange(ar.scaleLink.arTarget.position.y, target.y - 0.05f, target.y + 0.1f);
		Assert.InRange(ar.airdropBox.cube.velocity.magnitude, 0f, 0.05f);
		Assert.IsType<CritterWalkState>(Lead.currentState);
	}

	// Before the box is placed, Play is offered only while tracking holds; once placed, an interruption or the
	// refocus button freezes the level until Play places it again.
	[Fact]
	public void LostTrackingAndRefocusWithholdTheLevelUntilPlayIsPressedAgain()
	{
		ARController ar = Enter();
		session.HostSetTracking(ARTrackingState.ARTrackingStateLimited, ARTrackingStateReason.ARTrackingStateReasonExcessiveMotion);
		EngineHost.Run(1f);
		Assert.Equal(Vector3.zero, ar.playButton.transform.localScale);
		Assert.True(ar.tutorialObject.activeSelf);
		session.HostSetTracking(ARTrackingState.ARTrackingStateNormal, ARTrackingStateReason.ARTrackingStateReasonNone);
		EngineHost.Run(5f);
		PressPlay(ar, 4f);
		Assert.True(GameController.instance.AR_refocusButton.gameObject.activeSelf);

		session.HostInterrupt(true);
		EngineHost.Run(1f);
		float x = Lead.xform.position.x;
		Assert.Equal(0f, Time.timeScale);
		Assert.False(ar.hasTarget);
		Assert.False(ar.WorldCamera.enabled);
		Assert.False(GameController.instance.inputSystem.InputEnabled);
		session.HostInterrupt(false);
		EngineHost.Run(4f);
		Assert.Equal(x, Lead.xform.position.x);
		PressPlay(ar, 1f);
		Assert.Equal(1f, Time.timeScale);
		Assert.True(GameController.instance.inputSystem.InputEnabled);
		Assert.True(Lead.xform.position.x > x + 0.5f);

		Click(GameController.instance.AR_refocusButton.GetComponent<tk2dUIItem>(), 1f);
		Assert.Equal(0f, Time.timeScale);
		x = Lead.xform.position.x;
		PressPlay(ar, 1f);
		Assert.Equal(1f, Time.timeScale);
		Assert.True(Lead.xform.position.x > x + 0.5f);
		Assert.Empty(EngineHost.Errors);
	}

	// The phone walks round the placed box (30 x 20 x 20 units at about 55 units a metre) into it and out again.
	[Fact]
	public void ThePortalFollowsThePhoneRoundAndIntoTheBox()
	{
		ARController ar = Enter();
		PressPlay(ar, 4f);
		PortalManager portal = ar.portalManager;
		int inside = 1 << Layers.ARPORTALINSIDE_INT, outside = 1 << Layers.ARPORTALOUTSIDE_INT, content = 1 << Layers.WORLD_INT;
		GameObject shipArt = GameController.instance.spaceship.spineAnim.gameObject;
		Vector3 box = ar.scaleLink.arTarget.position + new Vector3(0f, 0.18f, 0f);
		void Phone(Vector3 offset, PortalManager.PortalState state, int shown, int hidden)
		{
			session.cameraPose = Pose(box + offset, Vector3.forward);
			EngineHost.Run(0.1f);
			Assert.Equal(state, portal.portalState);
			Assert.Equal(shown, ar.WorldCamera.cullingMask & shown);
			Assert.Equal(0, ar.WorldCamera.cullingMask & hidden);
			Assert.Equal(state == PortalManager.PortalState.OutsideBehind ? Layers.ARPORTALOUTSIDE_INT : 0, shipArt.layer);
			Assert.Equal(state == PortalManager.PortalState.InsideBox, portal.skyboxCube.parent == ar.WorldCamera.transform);
		}
		Phone(new Vector3(0.5f, 0f, 0.5f), PortalManager.PortalState.OutsideBehind, outside, content | inside);
		Phone(new Vector3(0f, 0f, 0.1f), PortalManager.PortalState.InsideBox, content | inside, outside);
		Phone(new Vector3(0f, 0f, -0.5f), PortalManager.PortalState.OutsideFront, content | outside, inside);
		Phone(new Vector3(0f, 0f, 0f), PortalManager.PortalState.InsideBox, content | inside, outside);
		Phone(new Vector3(0f, -0.4f, 0f), PortalManager.PortalState.OutsideBehind, outside, content | inside);
		Assert.Empty(EngineHost.Errors);
	}

	// Hopping critters get home on their own; the ship then flies out of the box, the AR session ends and the map is
	// out of AR mode.
	[Fact]
	public void WinningFliesTheShipOutOfTheBox()
	{
		ARController ar = Enter();
		PressPlay(ar, 0.1f);
		foreach (WalkyDude dude in ObjectRegistry.friendlyCritters) dude.canHopGaps = true;
		Lead.config.gapHopDistance = 2.5f;
		Transform ship = GameController.instance.spaceship.shakeyShip.transform, target = ar.shipController.takeoffTarget;
		for (int i = 0; i < 40 * 60 && ship.parent == GameController.instance.spaceship.transform; i++) EngineHost.Frame();
		Assert.True(GameController.instance.winning);
		Vector3 start = ship.position;
		EngineHost.Run(1.6f);
		Assert.True(Vector3.Distance(ship.position, target.position) < Vector3.Distance(start, target.position) - 5f);
		Assert.InRange(ship.lossyScale.x, 0.1f, 0.9f);
		EngineHost.Run(5f);

		Assert.Empty(EngineHost.Errors);
		Assert.True(GameModel.instance.HasCompletedLevel("A1"));
		Assert.NotNull(LevelSelectController.instance);
		Assert.False(session.running);
		Assert.False(GameModel.instance.ARMode);
	}

	// A depth layer of a multilayer level: its physics and critter layers, and its own query system over its geometry.
	static BackgroundLayer Layer(int index, float z, int world, int critter, int unsplit)
	{
		var layer = Layouts.Make<BackgroundLayer>("Layer" + index);
		layer.layerIndex = index;
		layer.z = z;
		layer.physicsLayer.value = 1 << world;
		layer.critterLayer.value = 1 << critter;
		var query = layer.colliderQuerySystem = Layouts.Make<ColliderQuerySystem>("Query" + index);
		query.gameObject.layer = unsplit;
		query.colliderLayerMask.value = 1 << world;
		query.queryLayerMask.value = 1 << unsplit;
		return layer;
	}

	// The ledge becomes an Escher platform on the front layer; a deck 10 units deeper, on the next layer, is laid so
	// that, seen from the phone, its floor runs on from 2 units before the ledge's end (1, -3). The lead critter crosses.
	[Fact]
	public void AnEscherBridgeCarriesACritterOntoTheDeeperLayer()
	{
		ARController ar = Enter();
		PressPlay(ar, 2f);
		CameraScaleLink link = ar.scaleLink;
		session.cameraPose = Pose(link.arTarget.position + (new Vector3(0f, -2f, -17.5f) - link.worldTarget.position) / link.scale, Vector3.forward);
		EngineHost.Frame();
		Vector3 eye = ar.WorldCamera.transform.position, under = new Vector3(-1f, -3f, 0f);
		Vector3 start = eye + (under - eye) * ((10f - eye.z) / -eye.z);
		BackgroundLayer far = null;
		EngineHost.Build(() => {
			var manager = Layouts.Make<EscherPlatformManager>("Escher");
			manager.distThresholdNear = 10f;
			manager.distThresholdFar = 5f;
			var ledge = System.Array.Find(Object.FindObjectsOfType<SplittableMesh>(), m => m.name == "Ledge").gameObject.AddComponent<EscherPlatform>();
			ledge.backgroundLayer = Layer(0, 0f, Layers.WORLD_INT, Layers.CRITTER_INT, Layers.UNSPLIT_WORLD_INT);
			far = Layer(1, 10f, Layers.ARBACKGROUNDONE_INT, Layers.ARCRITTERONE_INT, Layers.ARUNSPLIT_ONE_INT);
			var deck = Layouts.Block("Deck", new Rect(start.x, start.y - 0.5f, 8f, 0.5f), new Vector3(0f, 0f, 10f));
			deck.gameObject.layer = Layers.ARBACKGROUNDONE_INT;
			deck.gameObject.AddComponent<EscherPlatform>().backgroundLayer = far;
		});
		Lead.canEscherJump = true;
		Lead.config.backgroundLayerMask.value = 1 << Layers.ARBACKGROUNDONE_INT;
		EngineHost.Run(15f);

		Assert.Empty(EngineHost.Errors);
		Assert.Same(far, Lead.backgroundLayer);
		Assert.Equal(Layers.ARCRITTERONE_INT, Lead.gameObject.layer);
		Assert.Equal(10f, Lead.xform.position.z, 3);
		Assert.IsType<CritterWalkState>(Lead.currentState);
		Assert.InRange(Lead.xform.position.x, start.x, start.x + 8f);
		Assert.InRange(Lead.xform.localScale.x, 1.3f, 1.8f);
		Assert.True(Lead.isOnGround);
	}
}
