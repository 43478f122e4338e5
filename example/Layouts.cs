// Engine data stand-ins: the scene layouts, prefabs and resources an engine build would hold, laid out by code.
using System;
using System.Collections.Generic;
using System.Reflection;
using Spine;
using Spine.Unity;
using UnityEngine;

/// <summary>
/// Builds every prefab, resource and scene layout in code through EngineHost. RegisterAll creates
/// the shared silent sound and the prefabs, then registers one builder per scene name, and each
/// builder later lays out its scene from those prefabs. The builders read the static prefab fields,
/// so they only work after RegisterAll has run.
/// </summary>
public static class Layouts
{
	/// <summary>
	/// UI objects are placed as offsets from this point, 100 units above the world origin. UICamera
	/// sits 10 units in front of it, so a button at UIRoot + (8.9, 4.8) shows near the top right of
	/// that camera's view.
	/// </summary>
	public static readonly Vector3 UIRoot = new Vector3(0f, 100f, 0f);
	/// <summary>
	/// One silent TatSound shared by every library. Silent copies this reference into empty fields,
	/// so it must exist before the first Silent call.
	/// </summary>
	static TatSound silence;
	/// <summary>
	/// Set once by RegisterAll and read later by World, Critters, Level, LevelSelect and ShipBridge
	/// as scenes are built.
	/// </summary>
	static GameObject piecePrefab, linePrefab, pausePrefab, shippyPrefab, linkPrefab, sparkPrefab;

	/// <summary>
	/// Order matters here. The silent sound comes first because the resource setups below call
	/// Silent, and the prefabs are created before any scene is registered because the scene
	/// builders read them.
	/// </summary>
	public static void RegisterAll()
	{
		// Project physics settings: critters pass through each other (the walk state keeps them apart).
		Physics2D.IgnoreLayerCollision(Layers.CRITTER_INT, Layers.CRITTER_INT);
		silence = ScriptableObject.CreateInstance<TatSound>();
		// Silent fills only fields that can hold a single TatSound, so the ARboxHit array is set
		// here by hand to three copies of the silent sound.
		Resource("AudioLibrary", go => Silent(go.AddComponent<AudioLibrary>()).ARboxHit = new TatSoundObject[] { silence, silence, silence });
		Resource("TatManager", go => {
			go.AddComponent<TatManager>();
			// The chained assignment gives the TatMusic field and the local bank the same new
			// MusicSoundBank.
			var bank = go.AddComponent<TatMusic>().bank = ScriptableObject.CreateInstance<MusicSoundBank>();
			// ConvertAll over an 11-element array of nulls only supplies the count. Each slot gets
			// a fresh AudioClip, so tracks holds 11 distinct clips and no nulls.
			bank.tracks = Array.ConvertAll(new AudioClip[11], c => new AudioClip());
		});
		Resource("TransitionCard", TransitionCard);
		Resource("ElectricityArc", go => {
			var arc = Silent(go.AddComponent<ElectricityArcVisuals>());
			arc.lineRenderer = go.AddComponent<LineRenderer>();
			arc.lineRenderer.sharedMaterial = new Material((Shader)null);
			arc.useWirePower = false;
		});
		Resource("ARSystem", ARSystem);
		// SplitMesh keeps direct references to its own components and GameObject. World hands this
		// prefab's SplitMesh to the Cutter as the template for cut pieces.
		piecePrefab = EngineHost.CreatePrefab("SplitPiece", go => {
			var piece = go.AddComponent<SplitMesh>();
			piece.meshFilter = go.AddComponent<MeshFilter>();
			piece.meshRenderer = go.AddComponent<MeshRenderer>();
			piece.splittableMesh = go.AddComponent<SplittableMesh>();
			piece.xform = go.transform;
			piece.gameObject = go;
			go.AddComponent<PolygonCollider2D>();
		});
		// World gives this prefab to the split line ObjectPool. The handle is a child object, and
		// its SplitLineHandle becomes the visuals' rightHandle.
		linePrefab = EngineHost.CreatePrefab("SplitLine", go => {
			var handle = Make<SplitLineHandle>("Handle", go.transform);
			go.AddComponent<SplitLineVisuals>().rightHandle = handle;
		});
		pausePrefab = EngineHost.CreatePrefab("PauseScreen", PauseScreen);
		// Each RandomSettings pair is a range: 1 to 3, 1 to 2 and 1.5 to 2.5. Critters gives this
		// prefab to every walker, and ShipBridge instantiates it three times.
		shippyPrefab = EngineHost.CreatePrefab("ShippyDude", go => {
			var crew = go.AddComponent<ShippyDude>();
			crew.spineAnim = Skeleton("Spine", go.transform, "idle", "walk");
			crew.flipWait = new RandomSettings(1f, 3f);
			crew.walkWait = new RandomSettings(1f, 2f);
			crew.getPumpedSpeed = new RandomSettings(1.5f, 2.5f);
		});
		// LevelSelect uses this prefab for both level links and planetary links. Its
		// LevelMarkerConnector gets the LineRenderer on the same object.
		linkPrefab = EngineHost.CreatePrefab("Link", go => go.AddComponent<LevelMarkerConnector>().line = go.AddComponent<LineRenderer>());
		// Has no setup step of its own; Level passes it to the spaceship as sparkPrefab.
		sparkPrefab = EngineHost.CreatePrefab("Spark", null);
		foreach (FieldInfo f in typeof(Scenes).GetFields()) {
			// GetValue(null) reads each public field of Scenes as a static value cast to string,
			// so every field there must be a static string holding a scene name.
			string name = (string)f.GetValue(null);
			// The five named scenes get their own builders, and every other name falls through to
			// Level, so all remaining scenes share one level layout. The (Action) cast on the last
			// branch gives the nested conditionals a delegate type for the method groups.
			EngineHost.RegisterScene(name, name == Scenes.TITLE ? Title : name == Scenes.LEVEL_SELECT ? LevelSelect : name == Scenes.SETTINGS ? Settings
				: name == Scenes.CREDITS ? Credits : name == Scenes.SHIPBRIDGE ? ShipBridge : (Action)Level);
		}
	}

	static void Resource(string name, Action<GameObject> setup)
	{
		// The path is built from the name: Resource("ARSystem", ARSystem) registers the prefab as
		// "Prefabs/ARSystem".
		EngineHost.RegisterResource("Prefabs/" + name, EngineHost.CreatePrefab(name, setup));
	}

	public static T Make<T>(string name, Transform parent = null) where T : Component
	{
		// Adds T to a new object from Empty, so it starts at the world origin under the given
		// parent.
		return Empty(name, parent).gameObject.AddComponent<T>();
	}

	public static Transform Empty(string name, Transform parent = null, Vector3 position = default)
	{
		var t = new GameObject(name).transform;
		// The parent is set before the position, so position is in world space whatever the parent
		// is. With no arguments, the object sits at the world origin at the root. For example,
		// Empty("UIBottom", null, UIRoot + (0, -4.5, 0)) lands at (0, 95.5, 0).
		t.parent = parent;
		t.position = position;
		return t;
	}

	// Every empty sound field of a library gets the silent placeholder sound.
	static T Silent<T>(T o) where T : UnityEngine.Object
	{
		// Only public instance fields whose type can hold a TatSound (TatSound or a base type of
		// it) count, and object is excluded. Fields already set are kept. Arrays are skipped
		// because an array type cannot hold a single TatSound.
		foreach (FieldInfo f in o.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
			if (f.FieldType.IsAssignableFrom(typeof(TatSound)) && f.FieldType != typeof(object) && f.GetValue(o) == null) f.SetValue(o, silence);
		return o;
	}

	public static SkeletonAnimation Skeleton(string name, Transform parent, params string[] anims)
	{
		var data = new SkeletonData();
		// Every animation lasts 0.5 seconds. Only "walk" gets an event, "footstep" at 0.1 seconds;
		// the rest get an empty event list.
		foreach (string a in anims) data.AddAnimation(a, 0.5f, a == "walk" ? new[] { ("footstep", 0.1f) } : new (string, float)[0]);
		var spine = Make<SkeletonAnimation>(name, parent);
		// Make left the object at the world origin; resetting its local position puts the skeleton
		// on its parent instead.
		spine.transform.localPosition = Vector3.zero;
		spine.skeletonData = data;
		spine.gameObject.AddComponent<MeshRenderer>();
		return spine;
	}

	// A tk2d UI item on the UI layer with a box to click and the messages it sends (to itself without a target).
	public static tk2dUIItem Button(string name, Transform parent, Vector3 position, GameObject target, string click, string down = "", float size = 1f)
	{
		var item = Make<tk2dUIItem>(name, parent);
		// The UI layer is the only one UICamera's mask holds, and the main camera's mask leaves it
		// out, so only UICamera renders the item.
		item.gameObject.layer = Layers.UI_INT;
		item.transform.position = position;
		var box = item.gameObject.AddComponent<PolygonCollider2D>();
		// Halving each corner gives a square of side size centred on the item. Size 2 spans -1 to
		// 1 on both axes, and the default size 1 spans -0.5 to 0.5.
		box.SetPath(0, new[] { new Vector2(-size, -size) / 2, new Vector2(-size, size) / 2, new Vector2(size, size) / 2, new Vector2(size, -size) / 2 });
		box.isTrigger = true;
		item.gameObject.AddComponent<tk2dSprite>();
		// With no target, messages go to the item's own object. Callers can then add a receiving
		// component there, as World does for the camera and refocus buttons.
		item.sendMessageTarget = target ?? item.gameObject;
		item.SendMessageOnClickMethodName = click;
		item.SendMessageOnDownMethodName = down;
		return item;
	}

	// Where an item shows on the screen: through the highest camera that renders its layer (z < 0 when behind it).
	public static Vector3 ScreenPosition(tk2dUIItem item)
	{
		var cams = new List<Camera>(UnityEngine.Object.FindObjectsOfType<Camera>());
		// Sorting by descending depth makes Find return the enabled camera with the highest depth
		// whose culling mask contains the item's layer.
		cams.Sort((x, y) => y.depth.CompareTo(x.depth));
		Camera cam = cams.Find(c => c.enabled && (c.cullingMask & (1 << item.gameObject.layer)) != 0);
		// With no such camera, the result is (0, 0, -1), which reads as behind the camera. A
		// UI-layer item is found through UICamera (depth 1, UI only), since the main camera
		// excludes UI and the transition camera sees only its own layer.
		return cam != null ? cam.WorldToScreenPoint(item.transform.position) : new Vector3(0f, 0f, -1f);
	}

	// An orthographic UI camera (100 pixels a unit) over the UI root, seeing only the UI layer.
	static Camera UICamera()
	{
		var cam = Make<Camera>("UICamera");
		// The camera sits 10 units from UIRoot along -z, so UI laid out at UIRoot's z is in front
		// of it.
		cam.transform.position = UIRoot + new Vector3(0f, 0f, -10f);
		cam.orthographic = true;
		// Half the view height is 5.4 units, so the view spans UIRoot.y ± 5.4. At 100 pixels a
		// unit that is 1080 pixels tall, and the UI rows at y offsets 4.8 and -4.5 stay inside it.
		cam.orthographicSize = 5.4f;
		cam.cullingMask = 1 << Layers.UI_INT;
		// Depth 1 puts this camera ahead of lower-depth cameras in ScreenPosition's sort.
		cam.depth = 1f;
		cam.gameObject.AddComponent<tk2dUICamera>();
		return cam;
	}

	// A solid box of level geometry that cuts split.
	public static SplittableMesh Block(string name, Rect r, Vector3 position = default, Transform parent = null)
	{
		var mesh = new Mesh();
		// The quad is in local space, with corners ordered bottom-left, top-left, top-right,
		// bottom-right, and triangles 0,1,2 and 0,2,3 cover it. For example, Rect(-12, -6, 24, 2)
		// spans x -12 to 12 and y -6 to -4.
		mesh.vertices = new[] { new Vector3(r.xMin, r.yMin), new Vector3(r.xMin, r.yMax), new Vector3(r.xMax, r.yMax), new Vector3(r.xMax, r.yMin) };
		mesh.uv = new[] { new Vector2(0, 0), new Vector2(0, 1), new Vector2(1, 1), new Vector2(1, 0) };
		mesh.triangles = new[] { 0, 1, 2, 0, 2, 3 };
		var go = Empty(name, parent, position).gameObject;
		// WORLD is the only layer in the critters' layerMask, so their ground and wall checks see
		// blocks.
		go.layer = Layers.WORLD_INT;
		go.AddComponent<MeshFilter>().sharedMesh = mesh;
		go.AddComponent<MeshRenderer>();
		// The collider path repeats the mesh corners, so the collision shape matches the drawn
		// quad.
		go.AddComponent<PolygonCollider2D>().SetPath(0, new[] { new Vector2(r.xMin, r.yMin), new Vector2(r.xMin, r.yMax), new Vector2(r.xMax, r.yMax), new Vector2(r.xMax, r.yMin) });
		return go.AddComponent<SplittableMesh>();
	}

	// An area (exit, death, water...) over the box r around position.
	public static T Area<T>(string name, Rect r, Vector3 position = default, Transform parent = null) where T : BaseArea
	{
		// Built on an Empty, so the area sits at position in world space under parent. AreaHelper
		// keeps a reference back to the area.
		var area = Empty(name, parent, position).gameObject.AddComponent<T>();
		area.gameObject.AddComponent<AreaHelper>().area = area;
		// The four corners follow Block's order: bottom-left, top-left, top-right, bottom-right.
		// Bounds are computed before the sub-area is added to the list.
		var sub = new BaseArea.SubArea { xform = area.transform, parent = area, points = { r.min, new Vector2(r.xMin, r.yMax), r.max, new Vector2(r.xMax, r.yMin) } };
		BaseArea.CalculateBounds(sub);
		area.subAreas.Add(sub);
		return area;
	}

	// The main camera, 15 units in front of the world, with its controller and the audio listener.
	static CameraController MainCamera()
	{
		var cam = Make<Camera>("Camera");
		// The tag lets Camera.main find this camera.
		cam.tag = "MainCamera";
		// Every layer except UI, so UI items are drawn only by UICamera.
		cam.cullingMask = ~(1 << Layers.UI_INT);
		cam.transform.position = new Vector3(0f, 0f, -15f);
		cam.gameObject.AddComponent<TatListener>();
		var cameraController = cam.gameObject.AddComponent<CameraController>();
		cameraController.cam = cam;
		// The shaker is a separate root object, not a child of the camera.
		cameraController.shaker = Make<Shaker>("Shaker");
		cameraController.constrainToLevelBounds = cameraController.queryBoundsSystem = false;
		return cameraController;
	}

	// The camera, split system, input and GameController every playable scene has.
	public static GameController World(bool isTitle = false)
	{
		// The order is: camera, then SplitManager and its parts, then input, GameController and
		// UI. piecePrefab, linePrefab and pausePrefab must already exist, so World only works
		// after RegisterAll.
		var cameraController = MainCamera();
		var cam = cameraController.cam;
		cam.gameObject.AddComponent<WorldObject>().skipOnManualShift = true;

		// All split components share one GameObject. Each part that needs the manager is given it
		// explicitly, and the manager is given each part.
		var managerObject = new GameObject("SplitManager");
		var splitManager = managerObject.AddComponent<SplitManager>();
		var splitter = splitManager.splitter = managerObject.AddComponent<Splitter>();
		splitter.cutter = managerObject.AddComponent<Cutter>();
		splitter.cutter.splitMeshPrefab = piecePrefab.GetComponent<SplitMesh>();
		splitter.splitLineObjectPool = Make<ObjectPool>("LinePool");
		splitter.splitLineObjectPool.prefab = linePrefab;
		var previewer = splitManager.previewer = managerObject.AddComponent<SplitPreviewer>();
		previewer.splitManager = splitManager;
		previewer.previewLine = Make<TornEdgeGeometry>("PreviewLine");
		previewer.splitAnimationLine = Make<tk2dSlicedSprite>("SplitAnimationLine");
		previewer.commitTween = new SuperSimpleTweenSettings(0.1f, GoEaseType.Linear);
		var animator = splitManager.animator = managerObject.AddComponent<SplitAnimator>();
		animator.splitManager = splitManager;
		animator.splitJitter = new RandomSettings(0.01f, 0.01f);
		animator.splitJitterTween = new SuperSimpleTweenSettings(0.2f, GoEaseType.Linear);
		var shift = splitManager.input = managerObject.AddComponent<ShiftInputManager>();
		shift.inputCamera = cam;
		shift.splitManager = splitManager;
		shift.camController = cameraController;
		shift.enableClassifierPerfLogs = false;
		shift.pullTangentTween = new SuperSimpleTweenSettings(0.2f, GoEaseType.Linear);
		var dynamicSplitter = splitManager.dynamicSplitter = managerObject.AddComponent<DynamicSplitter>();
		dynamicSplitter.splitter = splitter;

		var input = Make<InputSystem>("Input");
		input.splitManager = splitManager;
		input.cameraController = cameraController;
		input.worldCamera = cam;

		var game = Make<GameController>("Game");
		game.isTitle = isTitle;
		game.gameCamera = cam;
		game.cameraController = cameraController;
		game.inputSystem = input;
		game.splitManager = splitManager;
		game.cameraDrunkMovement = Make<DrunkMovement>("CameraDrunk");
		game.uiCamera = UICamera();
		game.pausePrefab = pausePrefab;
		// The three corner buttons sit in a row 1.2 units apart, at x 8.9, 7.7 and 6.5. Pause
		// sends to the GameController. The other two have no target, so their messages go to the
		// CameraButton and ARRefocusButton added on their own objects.
		game.pauseButton = Button("Pause", null, UIRoot + new Vector3(8.9f, 4.8f), game.gameObject, "OnClickPause", "OnPressPause").gameObject;
		game.cameraButton = Button("CameraReset", null, UIRoot + new Vector3(7.7f, 4.8f), null, "ResetCamera", "OnPress").gameObject.AddComponent<CameraButton>();
		game.AR_refocusButton = Button("ARRefocus", null, UIRoot + new Vector3(6.5f, 4.8f), null, "OnClickRefocus", "OnPress").gameObject.AddComponent<ARRefocusButton>();
		game.uiCenterAnchor = Empty("UICenter", null, UIRoot);
		game.uiBottomAnchor = Empty("UIBottom", null, UIRoot + new Vector3(0f, -4.5f, 0f));
		// Level later reads this same UndoButton back through splitManager.input to add its
		// clickable item.
		var undo = shift.undoButton = Make<UndoButton>("Undo");
		undo.splitManager = splitManager;
		undo.sprite = undo.gameObject.AddComponent<tk2dSprite>();
		// Both keys have tangent 1, so the curve is the straight line from (0, 0) to (1, 1).
		undo.rumbleCurve = new AnimationCurve(new Keyframe(0f, 0f, 1f, 1f), new Keyframe(1f, 1f, 1f, 1f));
		var segments = new UndoButtonSegment[3];
		for (int i = 0; i < segments.Length; i++) {
			segments[i] = Make<UndoButtonSegment>("Segment" + i, undo.transform);
			// undoButton and index are set before Fill, which only fills null fields. Without this
			// order, Fill would add a new UndoButton on a child object instead of linking the real
			// one.
			segments[i].undoButton = undo;
			segments[i].index = i;
			Fill(segments[i]);
		}
		undo.segmentOne = segments[0];
		undo.segmentTwo = segments[1];
		undo.segmentThree = segments[2];
		Make<SceneAudio>("SceneAudio").settings = ScriptableObject.CreateInstance<AudioFaderSettings>();
		return game;
	}

	// A few critters on the ground; the level counts them as the ones that must get home.
	public static void Critters(int count, Vector3 start)
	{
		// All critters share one config object and one sound library, so a change to either
		// reaches every critter.
		var config = Make<WalkyDudeConfig>("CritterConfig");
		config.layerMask.value = 1 << Layers.WORLD_INT;
		config.groundDistance = config.wallDistance = 0.1f;
		config.radius = 0.4f;
		config.wallCheckYOffset = 0.2f;
		config.wallCheckYInterval = 0.3f;
		config.numWallChecks = 2;
		config.gapHopForce = new Vector2(2f, 4f);
		// Silent gives the new library's empty sound fields the silent sound.
		var sounds = Silent(ScriptableObject.CreateInstance<WalkyDudeAudioLibrary>());
		for (int i = 0; i < count; i++) {
			var dude = Make<WalkyDude>("Critter" + i);
			// Critters are spaced 1.2 units along x: with count 3 from x -3, they stand at -3,
			// -1.8 and -0.6. Their colliders are 0.8 across.
			dude.transform.position = start + new Vector3(i * 1.2f, 0f, 0f);
			// The CRITTER layer, which RegisterAll set to ignore collisions with itself.
			dude.gameObject.layer = Layers.CRITTER_INT;
			dude.config = config;
			dude.soundConfig = sounds;
			dude.body = dude.gameObject.AddComponent<Rigidbody2D>();
			dude.body.constraints = RigidbodyConstraints2D.FreezeRotation;
			dude.circleCollider = dude.gameObject.AddComponent<CircleCollider2D>();
			// The radius matches config.radius of 0.4. From Title's start height of -3.5, the
			// circle's bottom is at -3.9, which is 0.1 above the ground top at -4 and equal to
			// groundDistance.
			dude.circleCollider.radius = 0.4f;
			dude.worldObject = dude.gameObject.AddComponent<WorldObject>();
			dude.brent = Skeleton("Spine", dude.transform, "idle", "walk", "jump", "fall", "land", "stuck", "swim", "standup");
			// The event handler is wired both ways, to the skeleton in brent and to the walker.
			dude.spineEvents = dude.brent.gameObject.AddComponent<WalkyDudeSpineEventHandler>();
			dude.spineEvents.spineAnim = dude.brent;
			dude.spineEvents.dude = dude;
			dude.shippyDudePrefab = shippyPrefab;
		}
	}

	static void Title()
	{
		// World(true) marks the GameController as the title one.
		var game = World(true);
		// The ground spans x -12 to 12, with its top at y -4.
		Block("Ground", new Rect(-12f, -6f, 24f, 2f));
		Critters(3, new Vector3(-3f, -3.5f, 0f));
		var title = Make<TitleController>("Title");
		title.gameController = game;
		// Size 30 makes a 30 by 30 box, far larger than the 10.8-unit-high UI view, so the start
		// button covers the whole screen. Its z is 1 unit deeper than other UI at UIRoot.
		Button("Start", null, UIRoot + Vector3.forward, title.gameObject, "OnClickStart", "", 30f);
		Button("SocialLogin", null, UIRoot + new Vector3(8.5f, -4.5f), title.gameObject, "SocialLogin");
	}

	// The shared level: the critters' ledge ends 2 units above the ship's ground, which reaches in under it. A cut
	// at x = 0.5 crosses both tops; sliding the halves 2 units lines the ledge up with the ground.
	static void Level()
	{
		var game = World();
		Make<WorldBGM>("WorldBGM");
		Make<CritterTracker>("CritterTracker");
		game.windManager = Make<WindManager>("Wind");
		// The ledge spans x -14 to 1 and y -3.5 to -3. The ground spans x -2 to 14 and y -8 to -5.
		// Critters start at x -13, -11.8 and -10.6 with y -2.6, so their 0.4-radius circles rest
		// on the ledge top at -3.
		Block("Ledge", new Rect(-14f, -3.5f, 15f, 0.5f));
		Block("Ground", new Rect(-2f, -8f, 16f, 3f));
		Critters(3, new Vector3(-13f, -2.6f, 0f));

		var ship = Make<Spaceship>("Spaceship");
		// The ship stands at (9, -4.5), 0.5 above the ground's top at -5.
		ship.transform.position = new Vector3(9f, -4.5f, 0f);
		ship.spineAnim = Skeleton("Spine", ship.transform, "landing", "landing_bounce", "takeoff", "split", "unsplit", "split_loop");
		ship.splitAnimName = "split";
		ship.unsplitAnimName = "unsplit";
		ship.splitLoopAnimName = "split_loop";
		ship.splittableMesh = Make<MeshRenderer>("Hull", ship.transform).gameObject.AddComponent<SplittableMesh>();
		// Make put the hull at the world origin, so it is moved onto the ship here. The Empty
		// calls below pass the ship's position for the same reason.
		ship.splittableMesh.transform.position = ship.transform.position;
		ship.shakeyShip = Make<ShakeyShip>("Shakey", ship.transform);
		ship.shakeyShip.followTarget = Empty("Follow", ship.transform, ship.transform.position);
		ship.critterQuartersContainer = Empty("Quarters", ship.transform, ship.transform.position);
		ship.critterQuarters = Empty("Door", ship.critterQuartersContainer, ship.transform.position);
		ship.rtpcSpeedModifier = ship.gameObject.AddComponent<RTPCSpeedModifier>();
		ship.wobbler = ship.gameObject.AddComponent<SpaceshipWobbler>();
		ship.wobbler.spaceship = ship;
		// The takeoff points are 3 and 30 units above the ship, at y -1.5 and 25.5.
		ship.takeoffPointOne = Empty("Takeoff1", ship.transform, ship.transform.position + new Vector3(0f, 3f));
		ship.takeoffPointTwo = Empty("Takeoff2", ship.transform, ship.transform.position + new Vector3(0f, 30f));
		// All four tween fields share one settings object.
		ship.firstLiftoffTween = ship.secondLiftoffTween = ship.approachTweenSettings = ship.landingTweenSettings = new SuperSimpleTweenSettings(1f, GoEaseType.SineInOut);
		ship.sparkPrefab = sparkPrefab;
		ship.critterSlotWidth = 0.6f;
		// Runs after the ship's other fields are set, so it fills only the sound fields still
		// empty.
		Silent(ship);
		// The rect spans -2 to 2 across and -1 to 1.5 up, around an area placed at the ship's
		// position (9, -4.5) and parented to the ship.
		ship.exitArea = Area<CritterExitArea>("Exit", new Rect(-2f, -1f, 4f, 2.5f), ship.transform.position, ship.transform);
		ship.exitArea.spaceship = ship;

		var bounds = Make<CameraSmartBounds>("Bounds");
		// The RectTransform's size gives a 30 by 20 bounds rect.
		bounds.gameObject.AddComponent<RectTransform>().sizeDelta = new Vector2(30f, 20f);
		bounds.updateCameraRect = false;
		game.parallaxLocker = Make<ParallaxLocker>("Parallax");
		game.parallaxLocker.splitManager = game.splitManager;
		game.parallaxLocker.cameraController = game.cameraController;
		var undo = game.splitManager.input.undoButton;
		// Mirrors the pause button across the screen at x -8.9. It is a child of the undo object
		// and sends press, click and release messages to it.
		var item = Button("UndoItem", undo.transform, UIRoot + new Vector3(-8.9f, 4.8f), undo.gameObject, "OnClickUndoButton", "OnPressUndoButton");
		item.SendMessageOnUpMethodName = "OnReleaseUndoButton";
	}

	static void PauseScreen(GameObject go)
	{
		// Every button here sends its messages to the prefab root, where the PauseScreen component
		// lives.
		var pause = go.AddComponent<PauseScreen>();
		pause.cameraAnchors = new tk2dCameraAnchor[0];
		pause.tintObject = Empty("Tint", go.transform).gameObject;
		pause.buttonContainer = Empty("Buttons", go.transform).gameObject;
		// Button sets world positions, so all four option buttons start at the world origin inside
		// their container. offsetPerOption holds a 2.2-unit downward step.
		pause.resumeButton = Button("Resume", pause.buttonContainer.transform, Vector3.zero, go, "OnClickAnywhere", "", 2f).gameObject;
		pause.restartButton = Button("Restart", pause.buttonContainer.transform, Vector3.zero, go, "OnClickRestart", "", 2f).gameObject;
		pause.levelSelectButton = Button("Exit", pause.buttonContainer.transform, Vector3.zero, go, "OnClickExit", "", 2f).gameObject;
		pause.quitToDesktopButton = Button("Quit", pause.buttonContainer.transform, Vector3.zero, go, "OnClickQuit", "", 2f).gameObject;
		pause.hiddenStuff = Empty("Hidden", go.transform).gameObject;
		Button("Controls", pause.hiddenStuff.transform, new Vector3(-3f, -4f), go, "OnClickControls");
		Button("SingleHandle", pause.hiddenStuff.transform, new Vector3(3f, -4f), go, "OnClickSingleHandle");
		pause.offsetPerOption = new Vector3(0f, -2.2f, 0f);
		// Resume and Unpause send the same OnClickAnywhere message.
		pause.unpauseButton = Button("Unpause", go.transform, new Vector3(8.9f, 4.8f), go, "OnClickAnywhere").transform;
		pause.backgroundSprite = Make<tk2dSprite>("Background", go.transform);
		pause.buttonBackgroundSprite = Make<tk2dSlicedSprite>("ButtonBackground", go.transform);
		pause.transitionInTween = pause.transitionOutTween = new SuperSimpleTweenSettings(0.3f, GoEaseType.SineInOut);
	}

	static void TransitionCard(GameObject go)
	{
		// Silent runs first, while the card's sound fields are still empty.
		var card = Silent(go.AddComponent<TransitionCard>());
		var cam = card.transitionCamera = Make<Camera>("TransitionCamera", go.transform);
		cam.cullingMask = 1 << Layers.TRANSITION_CAMERA_INT;
		// Depth 10 is the highest of the cameras built here, and this camera sees only the
		// transition layer.
		cam.depth = 10f;
		cam.transform.localPosition = new Vector3(0f, 0f, -10f);
		card.card = Empty("Card", go.transform);
		card.background = Make<SimpleQuad>("Background", card.card);
		card.shadingOverlay = Make<SimpleQuad>("Shading", card.card);
		card.centerContent = Empty("Center", card.card);
		var fader = Make<MeshRenderer>("Circle", card.centerContent).gameObject.AddComponent<CircleFader>();
		fader.faderMaterial = new Material((Shader)null);
		card.circleFade = fader;
		card.circleFade.Radius = 3f;
		// The text fields are set by name through reflection, so each string must match a public
		// TransitionCard field. GetField returns null for a missing name, and the SetValue call
		// then throws.
		foreach (string text in new[] { "centerText", "nextCenterText", "centerTextAlt", "nextCenterTextAlt" }) {
			var mesh = Make<tk2dTextMesh>(text, card.centerContent);
			mesh.gameObject.AddComponent<MeshRenderer>();
			typeof(TransitionCard).GetField(text).SetValue(card, mesh);
		}
		// Only the "next" text moves, 6 units right; the other three stay at the content centre.
		card.nextCenterText.transform.localPosition = new Vector3(6f, 0f);
		foreach (string shadow in new[] { "leftShadow", "rightShadow", "topShadow", "bottomShadow" })
			typeof(TransitionCard).GetField(shadow).SetValue(card, Make<tk2dSprite>(shadow, card.card));
		card.slideInTween = card.slideOutTween = card.centerSwitchTween = new SuperSimpleTweenSettings(0.5f, GoEaseType.SineInOut);
	}

	// A planet with its markers in a ring; links follow the level table.
	static LevelSelectPlanet Planet(PlanetData data, Vector3 position, Transform parent, Dictionary<string, LevelMarker> markers)
	{
		var planet = Make<LevelSelectPlanet>(data.name, parent);
		planet.id = data.id;
		planet.transform.position = position;
		planet.planetObject = Make<tk2dSprite>("Art", planet.transform).gameObject;
		planet.linksContainer = Empty("Links", planet.transform);
		// The planet's own 8-unit button sits 1 unit deeper than its markers.
		Button(data.name, planet.transform, position + Vector3.forward, planet.gameObject, "OnClick", "", 8f);
		for (int i = 0; i < data.levelIDs.Length; i++) {
			// Markers are spaced evenly, clockwise from the left. With four levels, the angles π,
			// π/2, 0 and -π/2 put them left, top, right and bottom, each 3.5 units from the
			// planet. With no level IDs, no markers are made.
			float angle = (float)Math.PI * (1f - 2f * i / data.levelIDs.Length);
			var marker = Button(data.levelIDs[i], planet.transform, position + new Vector3(Mathf.Cos(angle), Mathf.Sin(angle)) * 3.5f, null, "OnClick").gameObject.AddComponent<LevelMarker>();
			// Button put the marker on the UI layer; layer 0 moves it back to the default layer,
			// which the main camera draws with the world.
			marker.gameObject.layer = 0;
			marker.levelID = data.levelIDs[i];
			marker.planet = planet;
			var visuals = marker.visuals = marker.gameObject.AddComponent<LevelMarkerVisuals>();
			visuals.node = Empty("Node", marker.transform, marker.transform.position);
			visuals.openObject = Empty("Open", visuals.node, marker.transform.position);
			visuals.completedObject = Empty("Completed", visuals.node).gameObject;
			visuals.label = Make<tk2dTextMesh>("Label", visuals.node);
			// Every level ID a planet lists needs an entry in Globals' level data for its label.
			visuals.label.text = Globals.instance.GetLevelDataByID(marker.levelID).displayName;
			planet.levelMarkers.Add(marker);
			// The dictionary maps level IDs to markers across all planets; a repeated ID keeps the
			// last marker.
			markers[marker.levelID] = marker;
		}
		return planet;
	}

	static void LevelSelect()
	{
		// Level select builds its own cameras instead of calling World.
		var cameraController = MainCamera();
		var cam = cameraController.cam;
		var ui = UICamera();

		var lsc = Make<LevelSelectController>("LevelSelectController");
		lsc.levelLinkPrefab = lsc.planetaryLinkPrefab = linkPrefab;
		lsc.cameraController = cameraController;
		lsc.cameraContainer = Empty("CameraContainer");
		lsc.camStartTransform = Empty("CameraStart", null, new Vector3(0f, 0f, -40f));
		lsc.planetLinkContainer = Empty("PlanetLinks");
		// uiCamera is a tk2dUICamera added to the world camera; ui2Camera is the one UICamera
		// already carries.
		lsc.uiCamera = cam.gameObject.AddComponent<tk2dUICamera>();
		lsc.ui2Camera = ui.GetComponent<tk2dUICamera>();
		lsc.UIoverlayCamera = ui;
		lsc.inputSystem = Make<LevelSelectInputSystem>("Input");
		lsc.inputSystem.cameraController = cameraController;
		lsc.inputSystem.worldCamera = cam;
		lsc._testPlanet = Empty("TestPlanet").gameObject;
		lsc.shareVideoButton = Button("ShareVideo", null, UIRoot + new Vector3(-8.5f, 4.5f), lsc.gameObject, "OnClickShareVideo", "OnPressButton").gameObject;
		lsc.settingsButton = Button("Settings", null, UIRoot + new Vector3(8.5f, 4.5f), lsc.gameObject, "OnClickSettings", "OnPressButton").gameObject;
		lsc.ARButtonContainer = Empty("ARButtons", null, UIRoot).gameObject;
		lsc.AREnterButton = Button("AREnter", lsc.ARButtonContainer.transform, UIRoot + new Vector3(8.5f, -4.5f), lsc.gameObject, "ClickARMode", "OnPressButton").gameObject;
		lsc.ARCloseButton = Button("ARClose", lsc.ARButtonContainer.transform, UIRoot + new Vector3(-8.5f, -4.5f), lsc.gameObject, "CloseARMode", "OnPressButton").gameObject;
		lsc.ARButton_Label_AR = Empty("AR", lsc.AREnterButton.transform).gameObject;
		lsc.ARButton_Label_RA = Empty("RA", lsc.AREnterButton.transform).gameObject;
		var tween = new SuperSimpleTweenSettings(1f, GoEaseType.SineInOut);
		// One settings object is shared by all eight tweens.
		lsc.exitLevelTween = lsc.linkProgressTween = lsc.linkPlanetProgressTween = lsc.gotoLevelPositionTween = lsc.gotoLevelTween = lsc.focusPlanetTween = lsc.focusPlanetFoVTween = lsc.playLevelPositionTween = tween;
		lsc.exitLevelLabelTween = lsc.linkRevealNodeTween = new SuperSimpleTweenSettings(0.5f, GoEaseType.SineInOut);
		lsc.gameStartFoV = 90f;
		lsc.gameStartZ = -40f;
		Silent(Make<LevelSelectAudioLibrary>("LevelSelectAudio"));
		Make<SceneAudio>("SceneAudio").settings = ScriptableObject.CreateInstance<AudioFaderSettings>();

		var bonus = lsc.bonusController = Make<LevelSelectBonusController>("Bonus");
		bonus.cameraController = cameraController;
		bonus.levelSelectController = lsc;
		lsc.bonusPlanetContainer = bonus.bonusPlanetContainer = Empty("BonusPlanets");
		// The same EndingSequence serves as both the level select intro and the bonus ending.
		var ending = lsc.introSequence = bonus.endingSequence = Make<EndingSequence>("Ending");
		lsc.mothership = ending.mothershipController = Make<LevelSelectMothership>("Mothership");
		lsc.mothership.transform.position = new Vector3(6f, 5f, 0f);
		// Layer 0 takes the mothership button off the UI layer, as Planet does for markers.
		Button("Mothership", lsc.mothership.transform, lsc.mothership.transform.position, lsc.mothership.gameObject, "OnClick", "", 3f).gameObject.layer = 0;
		ending.cameraStart = Empty("EndCameraStart", null, new Vector3(20f, 0f, 0f));
		ending.cameraEnd = ending.shipEnd = Empty("EndCameraEnd", null, new Vector3(0f, 0f, 0f));
		ending.shipStart = Empty("EndShipStart", null, new Vector3(30f, 10f, 0f));
		ending.cameraTween = ending.shipTween = new TweenSettings { duration = 2f };
		ending.deathRay = Empty("DeathRay").gameObject;
		ending.deathRay.SetActive(false);
		bonus.postCreditsShot = new LevelSelectBonusController.PostCreditsRevealSettings {
			panStart = Empty("PanStart", null, new Vector3(20f, 0f, 0f)), panEnd = Empty("PanEnd", null, new Vector3(-60f, -25f, 0f)),
			shipStart = Empty("ShipStart", null, new Vector3(30f, 10f, 0f)), shipEnd = Empty("ShipEnd", null, new Vector3(-60f, -15f, 0f)), duration = 2f,
		};

		var markers = new Dictionary<string, LevelMarker>();
		// main and extra count planets in each row separately.
		int main = 0, extra = 0;
		foreach (PlanetData data in Globals.instance.planetData) {
			// The planet with id 7 is treated as bonus even when its type is not Bonus, and it
			// also becomes ARPlanet.
			bool isBonus = data.type == PlanetData.PlanetType.Bonus || data.id == 7;
			// Main planets run left along y 0, at x 0, -20, -40 and so on. Bonus planets do the
			// same along y -25, inside the bonus container.
			var planet = Planet(data, isBonus ? new Vector3(-20f * extra++, -25f) : new Vector3(-20f * main++, 0f), isBonus ? lsc.bonusPlanetContainer : null, markers);
			if (data.id == 7) lsc.ARPlanet = planet;
		}
		// Links are added only after every planet exists, since a level can link to one on a later
		// planet. Every level ID and linked ID must have a marker, or the dictionary lookup throws
		// KeyNotFoundException.
		foreach (LevelData level in Globals.instance.levelData)
			foreach (string link in level.links) markers[level.levelID].links.Add(markers[link]);
		// The first and last levels must also have markers.
		lsc.firstLevel = markers[Globals.instance.FirstLevel.levelID];
		lsc.lastLevel = markers[Globals.instance.GetLastLevelID()];
		foreach (PlanetData data in Globals.instance.planetData)
			if (data.type == PlanetData.PlanetType.Bonus || data.id == 7) markers[data.levelIDs[0]].alwaysUnlocked = true;
	}

	// The settings panel, loaded over level select.
	static void Settings()
	{
		var screen = Make<SettingsScreen>("SettingsScreen");
		screen.transform.position = UIRoot;
		screen.content = Empty("Content", screen.transform, UIRoot);
		screen.background = Make<tk2dSprite>("Background", screen.transform);
		screen.closeButton = Button("Close", screen.transform, UIRoot + new Vector3(4f, 3f), screen.gameObject, "OnClickClose").gameObject;
		string[] names = { "Music", "SFX", "Haptics", "BatterySaver", "SignIn", "Credits" };
		for (int i = 0; i < names.Length; i++)
			Button(names[i], screen.content, UIRoot + new Vector3(i % 2 * 3f - 1.5f, 2f - i / 2 * 2f), screen.gameObject, "OnClick" + names[i], "", 1.5f);
		var res = Make<ResolutionSwitchControls>("Resolution", screen.content);
		res.resolutionTextMesh = Make<tk2dTextMesh>("ResolutionLabel", res.transform);
		string[] steps = { "PrevResolution", "NextResolution", "ToggleFullscreen" };
		for (int i = 0; i < steps.Length; i++)
			Button(steps[i], screen.content, UIRoot + new Vector3(i * 3f - 3f, -4f), res.gameObject, steps[i]);
	}

	// Text blocks to slice, one after another, over a small planet.
	static void Credits()
	{
		var game = World();
		var credits = Make<CreditsController>("Credits");
		credits.cam = game.gameCamera;
		credits.drunkMovement = Make<DrunkMovement>("Drunk");
		// Created disabled.
		credits.drunkMovement.enabled = false;
		credits.planetAnchor = Empty("PlanetAnchor", null, new Vector3(0f, -20f));
		credits.blockCenter = Empty("BlockCenter");
		credits.stringBlocks = new GameObject[3];
		for (int i = 0; i < credits.stringBlocks.Length; i++) {
			credits.stringBlocks[i] = Empty("Block" + i).gameObject;
			// Each of the three blocks holds one 8 by 2 splittable Block named "Text" at the
			// block's origin.
			Block("Text", new Rect(-4f, -1f, 8f, 2f), Vector3.zero, credits.stringBlocks[i].transform);
		}
		credits.slideInTween = new SuperSimpleTweenSettings(1f, GoEaseType.SineInOut);
		credits.endAngle = 0f;
		credits.delayBetweenBlocks = 3f;
		credits.forceRandom = new RandomSettings(2f, 4f);
		credits.exitButton = Button("Back", null, UIRoot + new Vector3(-8.5f, 4.5f), credits.gameObject, "OnClickBack").gameObject;
		credits.scoreText = Make<tk2dTextMesh>("Score");
		credits.highScoreText = Make<tk2dTextMesh>("HighScore");
	}

	// The mothership's bridge: its crew pacing, and the way back to the map.
	static void ShipBridge()
	{
		var game = World();
		for (int i = 0; i < 3; i++) {
			// Three posts at x -2, 0 and 2, each with a crew member instantiated as its child.
			var post = Empty("Post" + i, null, new Vector3(i * 2f - 2f, 0f));
			UnityEngine.Object.Instantiate(shippyPrefab, post.position, Quaternion.identity, post);
		}
		// OnClickExitToMothership goes to the GameController.
		Button("Back", null, UIRoot + new Vector3(-8.5f, 4.5f), game.gameObject, "OnClickExitToMothership");
	}

	// Every empty component, GameObject or Transform field of c gets a new child object.
	static T Fill<T>(T c) where T : Component
	{
		foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance)) {
			// Skips fields already set, abstract types that AddComponent cannot create, and types
			// that are neither GameObject nor Component.
			if (f.GetValue(c) != null || f.FieldType.IsAbstract || !(f.FieldType == typeof(GameObject) || typeof(Component).IsAssignableFrom(f.FieldType))) continue;
			var go = Empty(f.Name, c.transform).gameObject;
			// A GameObject field gets the new child itself, and a Transform field gets the child's
			// transform, since every GameObject already has one. Any other component type is added
			// to the child, which is named after the field.
			f.SetValue(c, f.FieldType == typeof(GameObject) ? go : f.FieldType == typeof(Transform) ? go.transform : (object)go.AddComponent(f.FieldType));
		}
		return c;
	}

	// The AR system a level instantiates in AR mode: cameras, ambient light, target finder, box, portal and the floor drop.
	static void ARSystem(GameObject go)
	{
		var ar = Make<ARController>("ARController", go.transform);
		var link = ar.scaleLink = Make<CameraScaleLink>("ScaleLink", ar.transform);
		link.arCamera = Make<Camera>("ARCamera", go.transform);
		link.worldCameraContainer = Empty("WorldCameraContainer", ar.transform);
		link.worldCameraContainer2 = Empty("WorldCameraContainer2", link.worldCameraContainer);
		// The world camera sits two containers deep under the controller, while the AR camera is a
		// direct child of the prefab root.
		link.worldCamera = Make<Camera>("WorldCamera", link.worldCameraContainer2);
		// Fill runs after the explicit assignments, so only the link's remaining empty fields get
		// children.
		Fill(link);
		ar.manager = Make<ARManager>("ARManager", ar.transform);
		ar.manager.arCamera = link.arCamera;
		ar.manager.arController = ar;
		ar.manager.scaleLink = link;
		Make<Light>("AmbientLight", ar.transform).gameObject.AddComponent<UnityEngine.XR.iOS.UnityARAmbient>();
		var finder = ar.targetFinder = ar.manager.targetFinder = Make<TargetFinder>("TargetFinder", ar.transform);
		finder.arCamera = link.arCamera;
		finder.controller = ar;
		finder.scaleLink = link;
		finder.targetRect = new Vector3(30f, 20f, 20f);
		finder.dashedCube = Fill(Make<DashedLineCube>("DashedCube", ar.transform));
		// floorLineRenderer exists because Fill created it on the line above.
		finder.dashedCube.floorLineRenderer.positionCount = 4;
		finder.dashedCube.mat = new Material((Shader)null);
		Fill(finder);
		ar.boxManager = Make<ARViewportMaskManager>("BoxManager", ar.transform);
		ar.boxManager.controller = ar;
		Fill(ar.boxManager);
		// Fill created both wires on the line above.
		ar.boxManager.leftWire.positionCount = ar.boxManager.rightWire.positionCount = 2;
		ar.portalManager = Make<PortalManager>("Portal", ar.transform);
		ar.portalManager.arSystem = ar;
		ar.portalManager.worldCamera = link.worldCamera;
		// Each mask holds a single layer.
		ar.portalManager.outsideFlags.value = 1 << Layers.ARPORTALOUTSIDE_INT;
		ar.portalManager.insideFlags.value = 1 << Layers.ARPORTALINSIDE_INT;
		Fill(ar.portalManager);
		ar.playButton = Button("ARPlay", ar.transform, UIRoot + new Vector3(0f, -3f), ar.gameObject, "OnPressPlay", "", 2f).gameObject;
		ar.uiContainer = Empty("UI", ar.transform);
		ar.statusText = Make<tk2dTextMesh>("Status", ar.uiContainer);
		ar.tutorialSprite = Make<tk2dSprite>("Tutorial", ar.uiContainer);
		ar.tutorialObject = ar.tutorialSprite.gameObject;
		// The mid-air box hangs from two ceiling points by springs; a small box on the phone pushes it.
		var air = ar.airdropBox = Make<AirdropBoxSimulation>("AirdropBox", ar.transform);
		// The airdrop box starts inactive.
		air.gameObject.SetActive(false);
		air.cube = Make<Rigidbody>("Cube", air.transform);
		air.cube.gameObject.AddComponent<BoxCollider>();
		air.cube.drag = air.cube.angularDrag = 3f;
		air.startingBlock = Empty("Start", air.transform, new Vector3(0f, 0.6f));
		air.startingBlockInside = Empty("StartInside", air.transform, new Vector3(0f, 0.3f));
		air.anchorOneCeiling = Make<Rigidbody>("CeilingOne", air.transform);
		air.anchorTwoCeiling = Make<Rigidbody>("CeilingTwo", air.transform);
		air.anchorOneJoint = air.cube.gameObject.AddComponent<SpringJoint>();
		air.anchorTwoJoint = air.cube.gameObject.AddComponent<SpringJoint>();
		foreach (var (ceiling, joint) in new[] { (air.anchorOneCeiling, air.anchorOneJoint), (air.anchorTwoCeiling, air.anchorTwoJoint) }) {
			// For both anchors: the ceiling body is kinematic, so the springs do not move it. It
			// is placed ceilingHeight above the box's origin, using that field's current value,
			// and joined to the cube with spring 60 and damper 8.
			ceiling.isKinematic = true;
			ceiling.transform.localPosition = new Vector3(0f, air.ceilingHeight);
			joint.connectedBody = ceiling;
			joint.spring = 60f;
			joint.damper = 8f;
		}
		var phone = Make<BoxCollider>("AirCameraCollider", link.arCamera.transform);
		// As a child of the AR camera, the small 0.1-unit box follows the phone. ar and air share
		// this same collider.
		ar.airboxCollider = air.cameraCollider = phone;
		phone.size = new Vector3(0.1f, 0.1f, 0.1f);
		phone.gameObject.AddComponent<ARCameraCollider>();
		// The ship's flights in and out of the box: in front of it, and far up and away.
		var ship = ar.shipController = Make<ARShipController>("ShipController", ar.transform);
		// The box target is 5 up and 10 toward -z; the takeoff target is 60 up and 40 toward -z.
		ship.ARboxTarget = Empty("ShipBoxTarget", ar.transform, new Vector3(0f, 5f, -10f));
		ship.takeoffTarget = Empty("ShipTakeoffTarget", ar.transform, new Vector3(0f, 60f, -40f));
		ship.ARfollowSpeedTween = ship.ARflyInTween = ship.ARapproachTween = ship.ARshipAppearTween = new SuperSimpleTweenSettings(1f, GoEaseType.SineInOut);
		ship.takeoffStartTween = ship.takeoffTween = ship.takeoffShrinkTween = ship.takeoffSpeedupTween = new SuperSimpleTweenSettings(1f, GoEaseType.SineIn);
		ship.ARfollowSpeed = 5f;
		var floorBox = ar.floordropBox = Make<FloorBoxSimulation>("FloorBox", ar.transform);
		var floor = Make<BoxCollider>("Floor", floorBox.transform);
		floor.tag = "ARFloorPlane";
		floor.size = new Vector3(100f, 1f, 100f);
		// The floor is 1 unit thick with its centre at y -0.5, so its top face lies at y 0.
		floor.transform.localPosition = new Vector3(0f, -0.5f, 0f);
		floorBox.cube = Make<Rigidbody>("Cube", floorBox.transform);
		floorBox.cube.gameObject.AddComponent<BoxCollider>();
		floorBox.cube.gameObject.AddComponent<ARFloorBoxCollisions>();
		floorBox.boxAnchor = Empty("Anchor", floorBox.cube.transform);
		// A BoxCollider defaults to a unit cube, so -0.5 puts the anchor on the cube's bottom
		// face.
		floorBox.boxAnchor.localPosition = new Vector3(0f, -0.5f, 0f);
		floorBox.cameraBody = Make<Rigidbody>("CameraBody", floorBox.transform);
		floorBox.cameraBody.isKinematic = true;
		floorBox.cameraCollider = floorBox.cameraBody.gameObject.AddComponent<BoxCollider>();
		// Unlike the collider on the AR camera, this ARCameraCollider is flagged floorSim.
		floorBox.cameraBody.gameObject.AddComponent<ARCameraCollider>().floorSim = true;
		ar.testFloorPlane = Empty("TestFloor", ar.transform).gameObject;
		ar.debugObject = Empty("Debug", ar.transform).gameObject;
		ar.statsWindow = Make<ARStatsWindow>("Stats", ar.transform);
	}
}
