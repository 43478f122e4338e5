using System.Collections.Generic;
using UnityEngine;
using Xunit;
using static Setup;

// The level designer's in-level tools, each run in a small level the way a designer drops it in.
public class DesignToolTests
{
	// The example's world with a 4x2 block on the origin, plus what the tool adds.
	static GameController Level(System.Action tools)
	{
		return World(() => {
			Layouts.Block("Block", new Rect(-2f, -1f, 4f, 2f));
			tools();
		});
	}

	// A cutter from (0.5, 3) straight down that slides the halves 0.1 of the longest slide.
	static TestCutter Cutter()
	{
		var cutter = Layouts.Make<TestCutter>("Cutter");
		cutter.transform.position = new Vector3(0.5f, 3f);
		cutter.target = Layouts.Empty("Target", null, new Vector3(0.5f, -3f));
		cutter.shiftAmount = 0.1f;
		return cutter;
	}

	// After its wait the cutter cuts along its line, slides the halves 2 units each way and releases, which locks the line.
	[Fact]
	public void TestCutterCutsShiftsAndLocks()
	{
		GameController game = Level(() => {
			var cutter = Cutter();
			cutter.waitSeconds = 0.5f;
			cutter.releaseOnEnd = true;
		});
		EngineHost.Run(0.3f);
		Assert.Null(game.splitManager.CurrentSplit);
		EngineHost.Run(2f);

		SplitData split = game.splitManager.CurrentSplit;
		Assert.Equal(new Vector2(0.5f, 3f), split.start);
		Assert.Equal(4f, split.ShiftDistance, 3);
		Assert.True(split.locked);
		Assert.Empty(EngineHost.Errors);
	}

	// A 1x1 test area right of a cut, then moved onto it: DynamicArea recuts it where it now sits, and
	// TestArea tracks a point lying in its shifted right half.
	[Fact]
	public void DynamicAreaRecutsAMovedAreaAndTestAreaTracksInsideIt()
	{
		TestArea area = null;
		Transform probe = null;
		GameController game = Level(() => {
			Cutter();
			area = Layouts.Make<TestArea>("Area");
			area.transform.position = new Vector3(3f, 0f);
			var sub = new BaseArea.SubArea { xform = area.transform, parent = area, points = { new Vector2(-0.5f, -0.5f), new Vector2(-0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(0.5f, -0.5f) } };
			BaseArea.CalculateBounds(sub);
			area.subAreas.Add(sub);
			area.gameObject.AddComponent<DynamicArea>();
			probe = Layouts.Empty("Probe");
			area.testObjects = new List<Transform> { probe };
		});
		EngineHost.Run(1f);
		Vector3 shift = game.splitManager.CurrentSplit.rightOffset;
		Assert.Single(area.subAreas);
		area.transform.position = new Vector3(0.5f, 0f);
		probe.position = new Vector3(0.75f, 0f) + shift;
		EngineHost.Frame();

		var pieces = area.subAreas.FindAll(a => a.enabled);
		Assert.Equal(2, pieces.Count);
		Assert.Equal(shift, pieces[1].offset);
		Assert.Equal(new Vector2(0.5f, 0.5f), pieces[1].points[2]);
		Assert.Equal(probe.gameObject, Assert.Single(area.occupantList));
		Assert.False(area.IsPointInside(new Vector3(0.75f, 0f)));
		Assert.Empty(EngineHost.Errors);
	}

	// A placeholder swaps in its prefab where it sits under its moved parent, a z fixer pins depth, a stairstep lays out its node chain.
	[Fact]
	public void PlacementToolsPlaceWhatTheyHold()
	{
		Transform fixedZ = null, stairs = null;
		Level(() => {
			var replacer = Layouts.Make<PrefabReplacer>("Placeholder");
			replacer.transform.parent = Layouts.Empty("Room", null, new Vector3(10f, 0f));
			replacer.transform.position = new Vector3(11f, 2f);
			replacer.prefab = EngineHost.CreatePrefab("Rock", go => go.AddComponent<CircleCollider2D>());
			replacer.forceZeroPosition = false;
			fixedZ = Layouts.Empty("Decal", null, new Vector3(1f, 1f, 5f));
			fixedZ.gameObject.AddComponent<EditorZFixer>();
			var steps = Layouts.Make<TestMakeStairstep>("Stairs");
			stairs = steps.startNode = Layouts.Empty("Step0", steps.transform);
			Layouts.Empty("Step2", Layouts.Empty("Step1", stairs));
			steps.offsetPerStep = new Vector2(1f, 0.5f);
			steps.offsetDeltaPerStep = new Vector2(0f, 0.25f);
		});
		EngineHost.Frame();

		CircleCollider2D rock = Object.FindObjectOfType<CircleCollider2D>();
		Assert.Equal(new Vector3(11f, 2f), rock.transform.position);
		Assert.Equal(new Vector3(1f, 1f, -0.025f), fixedZ.localPosition);
		Assert.Equal(new Vector3(1f, 0.5f), stairs.localPosition);
		Assert.Equal(new Vector3(1f, 1f), stairs.GetChild(0).GetChild(0).localPosition);
		Assert.Equal(new Vector3(3f, 2.25f), stairs.GetChild(0).GetChild(0).position);
		Assert.Empty(EngineHost.Errors);
	}

	// A 2x2 box with a vertical cut line through x = 0.5: it is swapped for one edge outline per side.
	[Fact]
	public void ColliderOptimizerCutsTheBoxIntoEdgeOutlines()
	{
		PolygonCollider2D box = null;
		Level(() => {
			var optimizer = Layouts.Make<TestColliderOptimizer>("Optimizer");
			optimizer.removalTestContainer = Layouts.Empty("Tests", optimizer.transform);
			var test = Layouts.Empty("Test", optimizer.removalTestContainer, new Vector3(5f, 0f));
			test.gameObject.AddComponent<EdgeCollider2D>().points = new[] { new Vector2(0.5f, 2f), new Vector2(0.5f, -2f) };
			box = Layouts.Make<PolygonCollider2D>("Box", test);
			box.transform.position = new Vector3(5f, 0f);
			box.SetPath(0, new[] { new Vector2(-1f, -1f), new Vector2(-1f, 1f), new Vector2(1f, 1f), new Vector2(1f, -1f) });
		});

		EdgeCollider2D[] pieces = box.GetComponents<EdgeCollider2D>();
		Assert.False(box.enabled);
		Assert.Equal(2, pieces.Length);
		Assert.Equal(5, pieces[0].points.Length);
		Assert.All(pieces[0].points, p => Assert.InRange(p.x, -1f, 0.5f));
		Assert.Contains(pieces[0].points, p => p.x == -1f);
		Assert.All(pieces[1].points, p => Assert.InRange(p.x, 0.5f, 1f));
		Assert.Empty(EngineHost.Errors);
	}

	// Live switches: TestSwitchPower holds a rotator off against its own start state, then on when flipped; TestMarkDynamicBug
	// turns a block dynamic and back on its timer.
	[Fact]
	public void LiveSwitchToolsDriveTheirTargets()
	{
		TestSwitchPower tool = null;
		Transform wheel = null;
		Powered powered = null;
		SplittableMesh block = null;
		Level(() => {
			var rotator = Layouts.Make<PoweredAutoRotate>("Rotator");
			rotator.target = wheel = Layouts.Empty("Wheel");
			rotator.rotationSpeed = 90f;
			powered = rotator.gameObject.AddComponent<Powered>();
			tool = Layouts.Make<TestSwitchPower>("Tool");
			tool.switchable = rotator;
			tool.powered = powered;
			tool.powerValue = true;
			var bug = Layouts.Make<TestMarkDynamicBug>("Bug");
			bug.testObj = block = Layouts.Block("Other", new Rect(4f, -1f, 2f, 2f));
			bug.sprite = bug.gameObject.AddComponent<tk2dSprite>();
			bug.interval = 0.5f;
		});
		float angle = wheel.eulerAngles.z;
		EngineHost.Run(0.4f);
		Assert.Equal(angle, wheel.eulerAngles.z);
		Assert.True(powered.IsPowered);
		Assert.False(block.isDynamic);
		EngineHost.Run(0.2f);
		Assert.True(block.isDynamic);
		EngineHost.Run(0.5f);
		Assert.False(block.isDynamic);

		tool.switchValue = true;
		EngineHost.Run(1f);
		Assert.Equal(angle + 90f, wheel.eulerAngles.z, 2f);
		Assert.Empty(EngineHost.Errors);
	}
}
