using System;
using Spine;
using Spine.Unity;
using UnityEngine;
using Xunit;

// Critters in levels laid out here: the game's own GameController, split machinery, spaceship, exit
// and death areas, with critters built like the game's prefab (body, circle, WorldObject, skeleton).
public class CritterTests
{
	GameController game;
	SplitManager splitManager;
	Spaceship ship;
	WalkyDudeConfig config;
	SkeletonData skeleton;

	static WalkyDudeConfig Config()
	{
		var config = new GameObject("CritterConfig").AddComponent<WalkyDudeConfig>();
		config.layerMask.value = 1 << Layers.WORLD_INT;
		config.radius = 0.25f;
		config.groundDistance = 0.1f;
		config.wallDistance = 0.1f;
		config.wallCheckYOffset = 0.2f;
		config.wallCheckYInterval = 0.1f;
		config.edgeCheckOffset = 0.05f;
		config.edgeFarCheckOffset = 0.15f;
		config.edgeDistance = 0.2f;
		config.farEdgeDistance = 0.2f;
		config.hopSensorDistance = 0.05f;
		config.edgeSensorFrameThreshold = 3;
		config.hopForceMode = ForceMode2D.Impulse;
		config.hopForce = new Vector2(0f, 2f);
		config.gapHopDistance = 1f;
		config.gapHopForce = new Vector2(2f, 3f);
		config.normalPhysicsMaterial = new PhysicsMaterial2D { friction = 0f };
		return config;
	}

	static SkeletonData Skeleton()
	{
		var data = new SkeletonData();
		foreach (var name in new[] { "idle", "walk", "fall", "land", "jump" }) data.AddAnimation(name, 0.5f);
		return data;
	}

	WalkyDude Critter(float x, float y)
	{
		var go = new GameObject("Critter");
		go.layer = Layers.CRITTER_INT;
		go.transform.position = new Vector3(x, y + 0.25f, 0f);
		go.AddComponent<Rigidbody2D>().constraints = RigidbodyConstraints2D.FreezeRotation;
		var circle = go.AddComponent<CircleCollider2D>();
		circle.radius = 0.25f;
		circle.sharedMaterial = config.normalPhysicsMaterial;
		go.AddComponent<WorldObject>();
		var skin = new GameObject("Skeleton");
		skin.transform.parent = go.transform;
		skin.transform.localPosition = Vector3.zero;
		var anim = skin.AddComponent<SkeletonAnimation>();
		anim.skeletonData = skeleton;
		skin.AddComponent<MeshRenderer>();
		var events = skin.AddComponent<WalkyDudeSpineEventHandler>();
		events.spineAnim = anim;
		var dude = go.AddComponent<WalkyDude>();
		events.dude = dude;
		dude.config = config;
		dude.soundConfig = ScriptableObject.CreateInstance<WalkyDudeAudioLibrary>();
		return dude;
	}

	static GameObject Box(float x0, float y0, float x1, float y1)
	{
		var go = new GameObject("Box");
		go.layer = Layers.WORLD_INT;
		go.AddComponent<PolygonCollider2D>().points = new[] { new Vector2(x0, y0), new Vector2(x0, y1), new Vector2(x1, y1), new Vector2(x1, y0) };
		return go;
	}

	static SplittableMesh Ground(float x0, float y0, float x1, float y1)
	{
		var go = Box(x0, y0, x1, y1);
		var mesh = new Mesh();
		mesh.vertices = new[] { new Vector3(x0, y0), new Vector3(x0, y1), new Vector3(x1, y1), new Vector3(x1, y0) };
		mesh.uv = new[] { new Vector2(0, 0), new Vector2(0, 1), new Vector2(1, 1), new Vector2(1, 0) };
		mesh.triangles = new[] { 0, 1, 2, 0, 2, 3 };
		go.AddComponent<MeshFilter>().sharedMesh = mesh;
		go.AddComponent<MeshRenderer>();
		return go.AddComponent<SplittableMesh>();
	}

	static T Area<T>(float x0, float y0, float x1, float y1) where T : BaseArea
	{
		var go = new GameObject(typeof(T).Name);
		var shape = go.AddComponent<PolygonCollider2D>();
		shape.isTrigger = true;
		shape.points = new[] { new Vector2(x0, y0), new Vector2(x0, y1), new Vector2(x1, y1), new Vector2(x1, y0) };
		var area = go.AddComponent<T>();
		go.AddComponent<AreaHelper>().area = area;
		area.shape = shape;
		var sub = new BaseArea.SubArea { xform = go.transform, parent = area };
		sub.points.AddRange(shape.points);
		BaseArea.CalculateBounds(sub);
		area.subAreas.Add(sub);
		return area;
	}

	static GameObject AudioLibraryPrefab()
	{
		return EngineHost.CreatePrefab("AudioLibrary", go => {
			var library = go.AddComponent<AudioLibrary>();
			foreach (var field in typeof(AudioLibrary).GetFields())
				if (field.FieldType == typeof(TatSoundObject)) field.SetValue(library, ScriptableObject.CreateInstance<TatSoundObject>());
		});
	}

	static GameObject TransitionCardPrefab()
	{
		return EngineHost.CreatePrefab("TransitionCard", go => {
			var card = go.AddComponent<TransitionCard>();
			T Child<T>(string name) where T : Component
			{
				var child = new GameObject(name);
				child.transform.parent = go.transform;
				child.AddComponent<MeshRenderer>();
				return child.AddComponent<T>();
			}
			card.circleFade = Child<CircleFader>("Fader");
			card.circleFade.faderMaterial = new Material((Shader)null);
			card.background = Child<SimpleQuad>("Background");
			card.shadingOverlay = Child<SimpleQuad>("Shading");
			card.card = Child<Transform>("Card");
			card.centerContent = Child<Transform>("Center");
			card.centerText = Child<tk2dTextMesh>("CenterText");
			card.nextCenterText = Child<tk2dTextMesh>("NextCenterText");
			card.centerTextAlt = Child<tk2dTextMesh>("CenterTextAlt");
			card.nextCenterTextAlt = Child<tk2dTextMesh>("NextCenterTextAlt");
			card.leftShadow = Child<tk2dSprite>("Left");
			card.rightShadow = Child<tk2dSprite>("Right");
			card.topShadow = Child<tk2dSprite>("Top");
			card.bottomShadow = Child<tk2dSprite>("Bottom");
			card.transitionCamera = Child<Camera>("TransitionCamera");
			card.transitionCamera.transform.localPosition = new Vector3(0f, 0f, -10f);
			card.slideInTween = card.slideOutTween = card.centerSwitchTween = new SuperSimpleTweenSettings(0.2f, GoEaseType.Linear);
		});
	}

	// Camera, split machinery and input as SplitTests lays them out, the GameController, scene audio,
	// the critter tracker and a landed spaceship whose exit spans x0..x1 above the floor at floorY.
	void BuildLevel(float exitX0, float exitX1, float floorY)
	{
		GameObject piecePrefab = EngineHost.CreatePrefab("SplitPiece", go => {
			var piece = go.AddComponent<SplitMesh>();
			piece.meshFilter = go.AddComponent<MeshFilter>();
			piece.meshRenderer = go.AddComponent<MeshRenderer>();
			piece.splittableMesh = go.AddComponent<SplittableMesh>();
			piece.xform = go.transform;
			piece.gameObject = go;
		});
		GameObject linePrefab = EngineHost.CreatePrefab("SplitLine", go => {
			var handle = new GameObject("Handle").AddComponent<SplitLineHandle>();
			handle.transform.parent = go.transform;
			go.AddComponent<SplitLineVisuals>().rightHandle = handle;
		});

		var cam = new GameObject("Camera").AddComponent<Camera>();
		cam.transform.position = new Vector3(0, 0, -15);
		cam.gameObject.AddComponent<WorldObject>();
		var cameraController = cam.gameObject.AddComponent<CameraController>();
		cameraController.cam = cam;
		cameraController.queryBoundsSystem = false;
		cameraController.shaker = new GameObject("Shaker").AddComponent<Shaker>();

		var managerObject = new GameObject("SplitManager");
		splitManager = managerObject.AddComponent<SplitManager>();
		var splitter = managerObject.AddComponent<Splitter>();
		splitter.cutter = managerObject.AddComponent<Cutter>();
		splitter.cutter.splitMeshPrefab = piecePrefab.GetComponent<SplitMesh>();
		splitter.splitLineObjectPool = new GameObject("LinePool").AddComponent<ObjectPool>();
		splitter.splitLineObjectPool.prefab = linePrefab;
		splitManager.splitter = splitter;
		var previewer = managerObject.AddComponent<SplitPreviewer>();
		previewer.splitManager = splitManager;
		previewer.previewLine = new GameObject("PreviewLine").AddComponent<TornEdgeGeometry>();
		previewer.splitAnimationLine = new GameObject("SplitAnimationLine").AddComponent<tk2dSlicedSprite>();
		previewer.commitTween = new SuperSimpleTweenSettings(0.1f, GoEaseType.Linear);
		splitManager.previewer = previewer;
		var animator = managerObject.AddComponent<SplitAnimator>();
		animator.splitManager = splitManager;
		animator.splitJitter = new RandomSettings(0.01f, 0.01f);
		animator.splitJitterTween = new SuperSimpleTweenSettings(0.2f, GoEaseType.Linear);
		splitManager.animator = animator;
		var shift = managerObject.AddComponent<ShiftInputManager>();
		shift.inputCamera = cam;
		shift.splitManager = splitManager;
		shift.camController = cameraController;
		shift.enableClassifierPerfLogs = false;
		shift.pullTangentTween = new SuperSimpleTweenSettings(0.2f, GoEaseType.Linear);
		var undo = new GameObject("Undo").AddComponent<UndoButton>();
		undo.splitManager = splitManager;
		undo.sprite = undo.gameObject.AddComponent<tk2dSprite>();
		shift.undoButton = undo;
		splitManager.input = shift;
		var dynamicSplitter = managerObject.AddComponent<DynamicSplitter>();
		dynamicSplitter.splitter = splitter;
		splitManager.dynamicSplitter = dynamicSplitter;

		var input = new GameObject("Input").AddComponent<InputSystem>();
		input.splitManager = splitManager;
		input.cameraController = cameraController;
		input.worldCamera = cam;

		game = new GameObject("Game").AddComponent<GameController>();
		game.gameCamera = cam;
		game.cameraController = cameraController;
		game.cameraDrunkMovement = cam.gameObject.AddComponent<DrunkMovement>();
		game.inputSystem = input;
		game.splitManager = splitManager;
		new GameObject("SceneAudio").AddComponent<SceneAudio>().settings = ScriptableObject.CreateInstance<AudioFaderSettings>();
		new GameObject("CritterTracker").AddComponent<CritterTracker>();

		var exit = Area<CritterExitArea>(exitX0, floorY, exitX1, floorY + 2f);
		var shipObject = new GameObject("Spaceship");
		shipObject.transform.position = new Vector3((exitX0 + exitX1) * 0.5f, floorY + 0.5f, 0f);
		ship = shipObject.AddComponent<Spaceship>();
		ship.skipIntroAnim = true;
		ship.exitArea = exit;
		exit.spaceship = ship;
		var shipSkin = new GameObject("ShipSkeleton");
		shipSkin.transform.parent = shipObject.transform;
		ship.spineAnim = shipSkin.AddComponent<SkeletonAnimation>();
		ship.spineAnim.skeletonData = new SkeletonData().AddAnimation("landing", 1f).AddAnimation("landing_bounce", 0.5f).AddAnimation("takeoff", 1f);
		var hull = new GameObject("Hull");
		hull.transform.parent = shipObject.transform;
		hull.transform.localPosition = Vector3.zero;
		hull.AddComponent<MeshRenderer>();
		ship.splittableMesh = hull.AddComponent<SplittableMesh>();
		ship.shakeyShip = new GameObject("ShipShaker").AddComponent<ShakeyShip>();
		ship.shakeyShip.followTarget = new GameObject("ShipShakerTarget").transform;
		ship.takeoffPointOne = new GameObject("TakeoffOne").transform;
		ship.takeoffPointOne.position = shipObject.transform.position + new Vector3(0f, 3f, 0f);
		ship.takeoffPointTwo = new GameObject("TakeoffTwo").transform;
		ship.takeoffPointTwo.position = shipObject.transform.position + new Vector3(0f, 10f, 0f);
		ship.rtpcSpeedModifier = shipObject.AddComponent<RTPCSpeedModifier>();
		ship.wobbler = shipObject.AddComponent<SpaceshipWobbler>();
		ship.wobbler.spaceship = ship;
		ship.critterQuartersContainer = new GameObject("Quarters").transform;
		ship.critterQuartersContainer.parent = shipObject.transform;
		ship.critterQuartersContainer.localPosition = Vector3.zero;
		ship.critterQuarters = ship.critterQuartersContainer;

		config = Config();
		skeleton = Skeleton();
	}

	GameObject ShippyPrefab()
	{
		return EngineHost.CreatePrefab("ShippyDude", go => {
			var shippy = go.AddComponent<ShippyDude>();
			shippy.spineAnim = go.AddComponent<SkeletonAnimation>();
			shippy.spineAnim.skeletonData = skeleton;
			go.AddComponent<MeshRenderer>();
		});
	}

	// The level is registered as the first level of the game's table (ID "F1"), with its successor
	// as an empty scene, and loaded the way the game loads levels.
	void PlayLevel(Action layout)
	{
		EngineHost.Reset();
		ObjectRegistry.Cleanup();
		GameController.levelConfig = default(GameController.LevelConfig);
		Application.persistentDataPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "critter-tests", Guid.NewGuid().ToString("N"));
		GameModel.instance.Init();
		EngineHost.RegisterResource("Prefabs/AudioLibrary", AudioLibraryPrefab());
		EngineHost.RegisterResource("Prefabs/TransitionCard", TransitionCardPrefab());
		LevelData first = Globals.instance.FirstLevel;
		EngineHost.RegisterScene(first.sceneName, layout);
		EngineHost.RegisterScene(Globals.instance.GetLevelDataByID(first.links[0]).sceneName, () => { });
		UnityEngine.SceneManagement.SceneManager.LoadScene(first.sceneName);
		EngineHost.Frame();
	}

	// A bare floor world for the walking rules: the critter is told to begin, as DudeSpawner does.
	WalkyDude Walkway(Func<WalkyDude> layout)
	{
		EngineHost.Reset();
		ObjectRegistry.Cleanup();
		WalkyDude dude = null;
		EngineHost.Build(() => {
			config = Config();
			skeleton = Skeleton();
			dude = layout();
		});
		EngineHost.Frame();
		dude.BeginLevel();
		return dude;
	}

	// Runs for the given time and returns the largest x the critter reached.
	static float RunTrackingX(WalkyDude dude, float seconds)
	{
		float maxX = float.MinValue;
		for (int i = 0; i < seconds * 60; i++) {
			EngineHost.Frame();
			maxX = Mathf.Max(maxX, dude.xform.position.x);
		}
		return maxX;
	}

	Vector3 ToScreen(float x, float y)
	{
		return game.gameCamera.WorldToScreenPoint(new Vector3(x, y, 0));
	}

	void Drag(float x, float fromY, float toY)
	{
		Input.SetMousePosition(ToScreen(x, fromY));
		Input.SetMouseButton(0, true);
		EngineHost.Frame();
		for (int i = 1; i <= 10; i++) {
			Input.SetMousePosition(ToScreen(x, Mathf.Lerp(fromY, toY, i / 10f)));
			EngineHost.Frame();
		}
		Input.SetMouseButton(0, false);
		EngineHost.Frame();
	}

	[Fact]
	public void CrittersWalkIntoTheSpaceshipAndTheLevelIsWon()
	{
		PlayLevel(() => {
			BuildLevel(3f, 5f, 0f);
			Ground(-6f, -1f, 6f, 0f);
			GameObject shippy = ShippyPrefab();
			Critter(-3f, 0f).shippyDudePrefab = shippy;
			Critter(-1f, 0f).shippyDudePrefab = shippy;
		});
		EngineHost.Run(5f);
		Assert.Equal(2, game.numCritters);
		Assert.False(GameModel.instance.HasCompletedLevel("F1"));

		EngineHost.Run(5f);
		Assert.Equal(2, game.numCrittersHome);
		Assert.Equal(2, ship.shipDudes.Count);
		Assert.Empty(ObjectRegistry.friendlyCritters);
		Assert.True(GameModel.instance.HasCompletedLevel("F1"));

		// The win goes on to the next level.
		EngineHost.Run(5f);
		Assert.Equal("F2", GameController.levelConfig.levelID);
		Assert.Empty(EngineHost.Errors);
	}

	[Fact]
	public void CritterInADeathAreaDiesAndTheLevelRestarts()
	{
		WalkyDude dude = null;
		PlayLevel(() => {
			BuildLevel(4f, 5f, 0f);
			Ground(-6f, -1f, 6f, 0f);
			Area<DeathArea>(0f, 0f, 1f, 1f);
			dude = Critter(-2f, 0f);
		});
		GameController first = game;
		EngineHost.Run(5f);
		Assert.True(dude.isDead);
		Assert.Equal(1, first.numCrittersDead);
		Assert.True(first.losing);
		Assert.Equal(0, first.numCrittersHome);

		EngineHost.Run(6f);
		Assert.True(GameController.levelConfig.isRetry);
		Assert.NotSame(first, GameController.instance);
		Assert.False(Assert.Single(ObjectRegistry.allCritters).isDead);
		Assert.Empty(EngineHost.Errors);
	}

	[Fact]
	public void CritterTurnsAroundAtAWall()
	{
		WalkyDude dude = Walkway(() => {
			Box(-5f, -1f, 5f, 0f);
			Box(2f, 0f, 3f, 2f);
			return Critter(0f, 0f);
		});
		float maxX = RunTrackingX(dude, 3f);

		Assert.InRange(maxX, 1.5f, 2f - 0.25f);
		Assert.Equal(WalkyDude.Direction.Left, dude.direction);
		Assert.True(dude.xform.position.x < 0.5f);
		Assert.Empty(EngineHost.Errors);
	}

	[Fact]
	public void CritterTurnsAtAnEdgeItCannotHopOrJump()
	{
		WalkyDude dude = Walkway(() => {
			Box(-5f, -1f, 1f, 0f);
			Box(1.6f, -3f, 5f, -0.2f);
			return Critter(0f, 0f);
		});
		float maxX = RunTrackingX(dude, 3f);

		Assert.True(maxX < 1f);
		Assert.Equal(WalkyDude.Direction.Left, dude.direction);
		Assert.Equal(0.25f, dude.xform.position.y, 2);
		Assert.Empty(EngineHost.Errors);
	}

	[Fact]
	public void CritterThatCanHopGapsHopsOverToGroundAcrossTheGap()
	{
		WalkyDude dude = Walkway(() => {
			Box(-5f, -1f, 1f, 0f);
			Box(1.6f, -3f, 5f, -0.2f);
			WalkyDude hopper = Critter(0f, 0f);
			hopper.canHopGaps = true;
			return hopper;
		});
		RunTrackingX(dude, 3f);

		Assert.True(dude.xform.position.x > 2.5f);
		Assert.Equal(0.05f, dude.xform.position.y, 2);
		Assert.Same(dude.walkState, dude.currentState);
		Assert.Empty(EngineHost.Errors);
	}

	[Fact]
	public void CritterOnASplitPieceMovesWithIt()
	{
		WalkyDude dude = null;
		PlayLevel(() => {
			BuildLevel(4f, 5f, 0f);
			Ground(-6f, -1f, 6f, 0f);
			dude = Critter(-3f, 0f);
		});
		Vector3 before = dude.xform.position;
		Drag(0f, 4f, -7f);
		EngineHost.Run(0.5f);
		Drag(3f, -0.5f, 1.5f);
		EngineHost.Run(1.5f);

		SplitData split = splitManager.CurrentSplit;
		Assert.True(split.locked);
		Assert.True(Mathf.Abs(split.leftOffset.y) > 0.3f);
		Assert.Equal(before.y + split.leftOffset.y, dude.xform.position.y, 1);
		Assert.True(dude.isOnGround);
		Assert.Empty(EngineHost.Errors);
	}

	// The critters' floor ends in a drop to the floor with the spaceship; a cut along the drop and a
	// slide of the halves (snapped level by the game) joins the floors.
	[Fact]
	public void CrittersReachTheExitOnlyAfterASplitClosesTheGap()
	{
		WalkyDude dude = null;
		PlayLevel(() => {
			BuildLevel(4f, 5f, -4f);
			Ground(-6f, -1f, 0.3f, 0f);
			Box(-6f, 0f, -5f, 2f);
			Ground(-0.3f, -5f, 6f, -4f);
			dude = Critter(-3f, 0f);
			dude.shippyDudePrefab = ShippyPrefab();
		});
		float maxX = RunTrackingX(dude, 8f);
		Assert.True(maxX < 0.3f);
		Assert.False(dude.isDead);
		Assert.Equal(0, game.numCrittersHome);

		Drag(0f, 4f, -7f);
		EngineHost.Run(0.5f);
		Drag(3f, -4.5f, -2.2f);
		EngineHost.Run(1.5f);
		Assert.Equal(2f, splitManager.CurrentSplit.rightOffset.y, 2);

		EngineHost.Run(14f);
		Assert.Equal(1, game.numCrittersHome);
		Assert.True(GameModel.instance.HasCompletedLevel("F1"));
		Assert.Empty(EngineHost.Errors);
	}
}
