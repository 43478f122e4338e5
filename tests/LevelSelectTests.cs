using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.XR.iOS;
using Xunit;

public class LevelSelectTests
{
	// The LevelSelect scene: planet 0 with F1..F5 in a chain, bonus planet 101 and the AR planet.
	class Map
	{
		public LevelSelectController controller;
		public LevelSelectPlanet bonusPlanet;
		public Dictionary<string, LevelMarker> markers = new Dictionary<string, LevelMarker>();
	}

	static Map map;

	static void FreshProfile()
	{
		Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "levelselect-tests", Guid.NewGuid().ToString("N"));
		GameModel.instance.Init();
		GameObject link = EngineHost.CreatePrefab("Link", go => go.AddComponent<LevelMarkerConnector>().line = go.AddComponent<LineRenderer>());
		EngineHost.RegisterScene("LevelSelect", () => map = BuildLevelSelect(link));
	}

	static T Make<T>(string name, Transform parent = null) where T : Component
	{
		var go = new GameObject(name);
		go.transform.parent = parent;
		return go.AddComponent<T>();
	}

	static Transform Empty(string name, Transform parent = null)
	{
		var t = new GameObject(name).transform;
		t.parent = parent;
		return t;
	}

	static LevelSelectPlanet Planet(Map m, int id, Vector3 position, Transform parent, params string[] levelIDs)
	{
		var planet = Make<LevelSelectPlanet>("Planet" + id, parent);
		planet.id = id;
		planet.transform.position = position;
		planet.planetObject = Empty("Art", planet.transform).gameObject;
		planet.linksContainer = Empty("Links", planet.transform);
		LevelMarker previous = null;
		foreach (string levelID in levelIDs) {
			var marker = Make<LevelMarker>(levelID, planet.transform);
			marker.transform.position = position + new Vector3(planet.levelMarkers.Count, 0f, 0f);
			marker.levelID = levelID;
			marker.planet = planet;
			var visuals = marker.visuals = marker.gameObject.AddComponent<LevelMarkerVisuals>();
			visuals.node = Empty("Node", marker.transform);
			visuals.openObject = Empty("Open", visuals.node);
			visuals.completedObject = Empty("Completed", visuals.node).gameObject;
			visuals.label = Make<tk2dTextMesh>("Label", visuals.node);
			planet.levelMarkers.Add(marker);
			if (previous != null)
				previous.links.Add(marker);
			previous = m.markers[levelID] = marker;
		}
		return planet;
	}

	static Map BuildLevelSelect(GameObject linkPrefab)
	{
		var m = new Map();
		var camera = Make<Camera>("Camera");
		camera.transform.position = new Vector3(0f, 0f, -15f);
		camera.fieldOfView = 60f;
		var cameraController = camera.gameObject.AddComponent<CameraController>();
		cameraController.cam = camera;
		cameraController.constrainToLevelBounds = false;
		cameraController.queryBoundsSystem = false;

		var lsc = m.controller = Make<LevelSelectController>("LevelSelectController");
		lsc.levelLinkPrefab = lsc.planetaryLinkPrefab = linkPrefab;
		lsc.cameraController = cameraController;
		lsc.cameraContainer = Empty("CameraContainer");
		lsc.camStartTransform = Empty("CameraStart");
		lsc.planetLinkContainer = Empty("PlanetLinks");
		lsc.uiCamera = Make<tk2dUICamera>("UICamera");
		lsc.ui2Camera = Make<tk2dUICamera>("UI2Camera");
		lsc.inputSystem = Make<LevelSelectInputSystem>("Input");
		lsc.inputSystem.cameraController = cameraController;
		lsc.inputSystem.worldCamera = camera;
		lsc._testPlanet = Empty("TestPlanet").gameObject;
		lsc.shareVideoButton = Empty("Share").gameObject;
		lsc.settingsButton = Empty("Settings").gameObject;
		lsc.ARButtonContainer = Empty("ARButtons").gameObject;
		lsc.AREnterButton = Empty("AREnter", lsc.ARButtonContainer.transform).gameObject;
		lsc.ARCloseButton = Empty("ARClose", lsc.ARButtonContainer.transform).gameObject;
		lsc.ARButton_Label_AR = Empty("AR", lsc.AREnterButton.transform).gameObject;
		lsc.ARButton_Label_RA = Empty("RA", lsc.AREnterButton.transform).gameObject;
		lsc.exitLevelTween = lsc.linkProgressTween = lsc.linkPlanetProgressTween = lsc.gotoLevelPositionTween = new SuperSimpleTweenSettings(1f, GoEaseType.SineInOut);
		lsc.linkRevealNodeTween = new SuperSimpleTweenSettings(0.5f, GoEaseType.BackOut);

		var audio = Make<LevelSelectAudioLibrary>("LevelSelectAudio");
		audio.newLevelDraw = audio.newPlanetDraw = audio.levelUnlock = audio.newPlanetUnlock = audio.newPlanetNodeReveal = ScriptableObject.CreateInstance<TatSound>();

		var bonus = lsc.bonusController = Make<LevelSelectBonusController>("Bonus");
		bonus.cameraController = cameraController;
		bonus.levelSelectController = lsc;
		lsc.bonusPlanetContainer = bonus.bonusPlanetContainer = Empty("BonusPlanets");
		var ending = lsc.introSequence = bonus.endingSequence = Make<EndingSequence>("Ending");
		lsc.mothership = ending.mothershipController = Make<LevelSelectMothership>("Mothership");
		bonus.postCreditsShot = new LevelSelectBonusController.PostCreditsRevealSettings {
			panStart = Empty("PanStart"), panEnd = Empty("PanEnd"), shipStart = Empty("ShipStart"), shipEnd = Empty("ShipEnd"), duration = 1f,
		};

		Planet(m, 0, Vector3.zero, null, "F1", "F2", "F3", "F4", "F5");
		lsc.firstLevel = m.markers["F1"];
		lsc.ARPlanet = Planet(m, 7, new Vector3(0f, 40f, 0f), lsc.bonusPlanetContainer);
		m.bonusPlanet = Planet(m, 101, new Vector3(40f, 0f, 0f), lsc.bonusPlanetContainer, "B1", "B2");
		m.markers["B1"].alwaysUnlocked = true;
		return m;
	}

	static LevelMarker.Status Status(string levelID)
	{
		return map.markers[levelID].status;
	}

	[Fact]
	public void MarkersShowTheProfilesProgress()
	{
		EngineHost.Reset();
		FreshProfile();
		GameModel.instance.CompleteLevel("F1");
		GameModel.instance.CompleteLevel("F2");

		LevelSelectController.LoadToFurthestLevel();
		EngineHost.Run(2f);

		Assert.Empty(EngineHost.Errors);
		Assert.Equal(LevelMarker.Status.Completed, Status("F1"));
		Assert.Equal(LevelMarker.Status.Completed, Status("F2"));
		Assert.Equal(LevelMarker.Status.Unlocked, Status("F3"));
		Assert.Equal(LevelMarker.Status.Locked, Status("F4"));
		Assert.Equal(LevelMarker.Status.Hidden, Status("F5"));
		Assert.True(map.markers["F2"].visuals.completedObject.activeSelf);
		Assert.Equal(1f, map.markers["F2"].GetConnectorForLink(map.markers["F3"]).Progress);
		Assert.Equal(0f, map.markers["F3"].GetConnectorForLink(map.markers["F4"]).Progress);
		Assert.True(map.controller.inputSystem.InputEnabled);
	}

	[Fact]
	public void ProgressionDrawsTheLinkAndUnlocksTheNextMarker()
	{
		EngineHost.Reset();
		FreshProfile();
		GameModel.instance.CompleteLevel("F1");
		GameModel.instance.CompleteLevel("F2");

		LevelSelectController.LoadForLevelProgression("F2");
		EngineHost.Run(0.5f);
		LevelMarkerConnector connector = map.markers["F2"].GetConnectorForLink(map.markers["F3"]);
		Assert.Equal(LevelMarker.Status.Locked, Status("F3"));
		Assert.Equal(0f, connector.Progress);
		Assert.False(map.controller.inputSystem.InputEnabled);

		EngineHost.Run(4f);
		Assert.Empty(EngineHost.Errors);
		Assert.Equal(LevelMarker.Status.Unlocked, Status("F3"));
		Assert.Equal(1f, connector.Progress);
		Assert.Equal(1f, map.markers["F3"].visuals.OpenValue);
		Assert.True(map.controller.inputSystem.InputEnabled);
	}

	[Fact]
	public void BonusPlanetIsRevealedOnceTheLastLevelIsDone()
	{
		EngineHost.Reset();
		FreshProfile();
		LevelSelectController.LoadToFurthestLevel();
		EngineHost.Run(2f);
		Assert.False(map.bonusPlanet.gameObject.activeSelf);
		Assert.Equal(LevelMarker.Status.Locked, Status("B1"));

		GameModel.instance.CompleteLevel(Globals.instance.LastLevel.levelID);
		LevelSelectController.LoadToFurthestLevel();
		EngineHost.Run(8f);

		Assert.Empty(EngineHost.Errors);
		Assert.True(map.bonusPlanet.gameObject.activeSelf);
		Assert.True(GameModel.instance.HasUnlockedBonusLevels);
		Assert.True(GameModel.instance.IsBonusPlanetRevealed(101));
		Assert.Equal(LevelMarker.Status.Unlocked, Status("B1"));
		Assert.Equal(LevelMarker.Status.Locked, Status("B2"));
	}

	// Fills every empty public field of a component with a new object of that type (layout padding for the AR box frame).
	static T Fill<T>(T c) where T : Component
	{
		foreach (var f in typeof(T).GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance)) {
			if (f.GetValue(c) != null || f.FieldType.IsAbstract) continue;
			var go = new GameObject(f.Name);
			go.transform.parent = c.transform;
			if (f.FieldType == typeof(GameObject)) f.SetValue(c, go);
			else if (f.FieldType == typeof(Transform)) f.SetValue(c, go.transform);
			else if (typeof(Component).IsAssignableFrom(f.FieldType)) f.SetValue(c, go.AddComponent(f.FieldType));
		}
		return c;
	}

	// An AR level: the game camera and split system the AR controller borrows, and the AR system with its floor box.
	static ARController BuildARLevel()
	{
		var cam = Make<Camera>("GameCamera");
		cam.transform.position = new Vector3(0f, 0f, -15f);
		var cameraController = cam.gameObject.AddComponent<CameraController>();
		cameraController.cam = cam;
		cameraController.queryBoundsSystem = cameraController.constrainToLevelBounds = false;
		var bounds = Make<CameraSmartBounds>("Bounds");
		bounds.gameObject.AddComponent<RectTransform>().sizeDelta = new Vector2(30f, 20f);
		bounds.updateCameraRect = false;

		var game = Make<GameController>("Game");
		game.gameCamera = cam;
		game.cameraController = cameraController;
		game.uiBottomAnchor = Empty("UIBottom");
		game.AR_refocusButton = Make<ARRefocusButton>("Refocus");
		game.AR_refocusButton.gameObject.AddComponent<tk2dUIItem>();
		var split = game.splitManager = Make<SplitManager>("SplitManager");
		split.splitter = split.gameObject.AddComponent<Splitter>();
		split.previewer = split.gameObject.AddComponent<SplitPreviewer>();
		split.previewer.splitManager = split;
		split.previewer.previewLine = Make<TornEdgeGeometry>("PreviewLine");
		split.previewer.splitAnimationLine = Make<tk2dSlicedSprite>("SplitLine");
		split.animator = split.gameObject.AddComponent<SplitAnimator>();
		split.animator.splitManager = split;
		split.input = split.gameObject.AddComponent<ShiftInputManager>();
		split.input.splitManager = split;
		split.input.inputCamera = cam;
		split.input.camController = cameraController;
		split.input.undoButton = Make<UndoButton>("Undo");
		split.input.undoButton.splitManager = split;
		split.input.undoButton.sprite = split.input.undoButton.gameObject.AddComponent<tk2dSprite>();
		game.inputSystem = Make<InputSystem>("Input");
		game.inputSystem.splitManager = split;
		game.inputSystem.cameraController = cameraController;
		game.inputSystem.worldCamera = cam;
		game.parallaxLocker = Make<ParallaxLocker>("Parallax");
		game.parallaxLocker.splitManager = split;
		game.parallaxLocker.cameraController = cameraController;

		var ar = Make<ARController>("ARController", Empty("ARSystem"));
		var link = ar.scaleLink = Make<CameraScaleLink>("ScaleLink", ar.transform);
		link.arCamera = Make<Camera>("ARCamera", ar.transform.parent);
		link.arTarget = Empty("ARTarget", ar.transform);
		link.worldCameraContainer = Empty("WorldCameraContainer", ar.transform);
		link.worldCameraContainer2 = Empty("WorldCameraContainer2", link.worldCameraContainer);
		link.worldCamera = Make<Camera>("WorldCamera", link.worldCameraContainer2);
		link.worldTarget = Empty("WorldTarget");
		ar.manager = Make<ARManager>("ARManager", ar.transform);
		ar.manager.arCamera = link.arCamera;
		ar.manager.arController = ar;
		ar.manager.scaleLink = link;
		var finder = ar.targetFinder = ar.manager.targetFinder = Make<TargetFinder>("TargetFinder", ar.transform);
		finder.arCamera = link.arCamera;
		finder.controller = ar;
		finder.scaleLink = link;
		finder.focusPlane = Empty("FocusPlane", ar.transform);
		finder.targetRect = new Vector3(30f, 20f, 20f);
		finder.dashedCube = Fill(Make<DashedLineCube>("DashedCube", ar.transform));
		finder.dashedCube.floorLineRenderer.positionCount = 4;
		finder.dashedCube.mat = new Material((Shader)null);
		finder.previewCube = Empty("PreviewCube", ar.transform);
		ar.boxManager = Make<ARViewportMaskManager>("BoxManager", ar.transform);
		ar.boxManager.controller = ar;
		Fill(ar.boxManager);
		ar.portalManager = Make<PortalManager>("Portal", ar.transform);
		ar.portalManager.arSystem = ar;
		ar.portalManager.worldCamera = link.worldCamera;
		ar.portalManager.skyboxCube = Empty("Skybox", ar.transform);
		ar.testFloorPlane = Empty("TestFloor", ar.transform).gameObject;
		ar.playButton = Make<tk2dUIItem>("Play", ar.transform).gameObject;
		ar.uiContainer = Empty("UI", ar.transform);
		ar.statusText = Make<tk2dTextMesh>("Status", ar.uiContainer);
		ar.tutorialSprite = Make<tk2dSprite>("Tutorial", ar.uiContainer);
		ar.tutorialObject = ar.tutorialSprite.gameObject;
		ar.debugObject = Empty("Debug", ar.transform).gameObject;
		ar.statsWindow = Make<ARStatsWindow>("Stats", ar.transform);
		ar.airdropBox = Make<AirdropBoxSimulation>("AirdropBox", ar.transform);
		ar.airdropBox.gameObject.SetActive(false);
		ar.airdropBox.cameraCollider = Make<BoxCollider>("AirCameraCollider", ar.transform);

		var floorBox = ar.floordropBox = Make<FloorBoxSimulation>("FloorBox", ar.transform);
		var floor = Make<BoxCollider>("Floor", floorBox.transform);
		floor.tag = "ARFloorPlane";
		floor.size = new Vector3(100f, 1f, 100f);
		floor.transform.localPosition = new Vector3(0f, -0.5f, 0f);
		floorBox.cube = Make<Rigidbody>("Cube", floorBox.transform);
		floorBox.cube.gameObject.AddComponent<BoxCollider>();
		floorBox.boxAnchor = Empty("Anchor", floorBox.cube.transform);
		floorBox.boxAnchor.localPosition = new Vector3(0f, -0.5f, 0f);
		floorBox.cameraBody = Make<Rigidbody>("CameraBody", floorBox.transform);
		floorBox.cameraBody.isKinematic = true;
		floorBox.cameraCollider = floorBox.cameraBody.gameObject.AddComponent<BoxCollider>();
		game.arController = ar;
		return ar;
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
		EngineHost.Reset();
		UnityARSessionNativeInterface.HostReset();
		ARController ar = null;
		EngineHost.Build(() => ar = BuildARLevel());
		var session = UnityARSessionNativeInterface.GetARSessionNativeInterface();
		// The phone looks 50 degrees down at a floor plane 0.8 m below it.
		session.cameraPose = ARKitPose(Vector3.zero, new Vector3(0f, -0.766f, 0.643f), new Vector3(0f, 0.643f, 0.766f));
		var floorPoint = new Vector3(0f, -0.8f, 0.67f);
		session.hitResults.Add(new ARHitTestResult { type = ARHitTestResultType.ARHitTestResultTypeExistingPlaneUsingExtent, anchorIdentifier = "floor", distance = 1.0, worldTransform = ARKitPose(floorPoint, Vector3.forward, Vector3.up) });
		EngineHost.Frame();
		session.HostSetTracking(ARTrackingState.ARTrackingStateNormal, ARTrackingStateReason.ARTrackingStateReasonNone);
		EngineHost.Run(7f);
		Assert.False(ar.targetFinder.IsMidairTarget);

		ar.OnPressPlay();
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
