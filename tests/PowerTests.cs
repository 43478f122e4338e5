/*
 * Tests the power pieces on the shared level, most of them built in code. Wire links a source to a
 * receiver with a soft rope carrying a PowerWire. ArcSource places an arc source with a fresh
 * config, and Node adds a wireless connection fed by an arc source on the same object. The tests
 * step the engine host and check which pieces have power, how doors, capsules and critters
 * respond, and that no errors were logged.
 */
using UnityEngine;
using Xunit;
using static Setup;

// Power on the example's shared level: its critters walk right along the ledge (top y = -3) from x = -13.
public class PowerTests
{
	static void Wire(Component source, Component receiver)
	{
		// The wire is given game objects rather than components, so any component on the source or
		// receiver object will do.
		var rope = Layouts.Make<Rope>("Wire");
		rope.settings = SoftSettings();
		var wire = rope.gameObject.AddComponent<PowerWire>();
		wire.rope = rope;
		wire.source = source.gameObject;
		wire.receiver = receiver.gameObject;
	}

	static PowerArcSource ArcSource(float x, float y)
	{
		var arc = Layouts.Make<PowerArcSource>("Node");
		arc.transform.position = new Vector3(x, y, 0f);
		arc.config = ScriptableObject.CreateInstance<PowerArcConfig>();
		return arc;
	}

	static PowerWirelessConnection Node(float x, float y)
	{
		// Each node carries its own arc source on the same object and uses it as its arcSource.
		var arc = ArcSource(x, y);
		var node = arc.gameObject.AddComponent<PowerWirelessConnection>();
		node.arcSource = arc;
		return node;
	}

	[Fact]
	public void CritterOnFloorSwitchOpensDoorThroughWire()
	{
		Load();
		Powered power = null;
		SplittableMesh piece = null;
		EngineHost.Build(() => {
			// The switch sits on the ledge top at x -9 to -8, in the path of critters walking
			// right from x = -13.
			var floorSwitch = Layouts.Area<FloorSwitchArea>("Switch", new Rect(-9f, -3f, 1f, 0.5f));
			floorSwitch.targets = new SwitchArea.SwitchTarget[0];
			floorSwitch.buttonTop = Layouts.Block("ButtonTop", new Rect(-9f, -3.1f, 1f, 0.2f));
			floorSwitch.buttonPressOffset = new Vector3(0f, -0.1f, 0f);
			var door = Layouts.Make<RetractableDoor>("Door");
			power = door.gameObject.AddComponent<Powered>();
			door.retractOffset = new Vector3(0f, 3f, 0f);
			door.tweenSettings.duration = 0.5f;
			// The door piece stands 3 high at (5, 0). Retracting moves it up by 3 over 0.5 s.
			piece = Layouts.Block("DoorPiece", new Rect(-0.5f, 0f, 1f, 3f), new Vector3(5f, 0f, 0f), door.transform);
			Wire(floorSwitch, door);
		});
		// By 5 s a critter is on the switch: the door is powered, the piece is at y = 3, and every
		// wire segment stays between y = -10 and 5.
		EngineHost.Run(5f);
		Assert.True(power.IsPowered);
		Assert.Equal(new Vector3(5f, 3f, 0f), piece.transform.position);
		Assert.All(Object.FindObjectOfType<Rope>().segments, s => Assert.InRange(s.Position.y, -10f, 5f));

		// 5 s later the critter has left the switch, power drops and the piece is back at y = 0.
		EngineHost.Run(5f);
		Assert.False(power.IsPowered);
		Assert.Equal(new Vector3(5f, 0f, 0f), piece.transform.position);
		Assert.Empty(EngineHost.Errors);
	}

	// A generator wired to a wireless node whose arc powers a second node, wired on to a capsule: cutting the
	// generator drops the arc and the capsule lets its critter go.
	[Fact]
	public void CuttingPowerToAWirelessLinkFreesTheCapsuleCritter()
	{
		Load();
		Switchable generator = null;
		PowerWirelessConnection far = null;
		WalkyDude dude = null;
		EngineHost.Build(() => {
			generator = Layouts.Make<PowerGenerator>("Generator").gameObject.AddComponent<Switchable>();
			// The two nodes are 2 units apart at y = 4. Only the near node is wired to the
			// generator.
			PowerWirelessConnection near = Node(-4f, 4f);
			far = Node(-2f, 4f);
			Wire(generator, near);
			var capsule = Layouts.Make<CritterCapsule>("Capsule");
			capsule.critter = dude = ObjectRegistry.friendlyCritters[0];
			capsule.critterList = new System.Collections.Generic.List<WalkyDude>();
			// The capsule takes the level's first critter and is centred on where that critter
			// already stands.
			capsule.center = Layouts.Empty("Center", capsule.transform, dude.transform.position);
			capsule.spineAnim = Layouts.Skeleton("Spine", capsule.transform, "open", "close");
			capsule.openAnimName = "open";
			capsule.closeAnimName = "close";
			Wire(far, capsule);
		});
		// After 1 s power has reached the far node over the arc, and the capsule holds the critter
		// in its prison state.
		EngineHost.Run(1f);
		Assert.True(far.HasPower());
		Assert.IsType<CritterPrisonState>(dude.currentState);

		generator.SwitchOff();
		EngineHost.Run(3f);
		Assert.False(far.HasPower());
		Assert.Same(dude.walkState, dude.currentState);
		Assert.Empty(EngineHost.Errors);
	}

	// A cycler's curve is read over and over through its loop: power comes and goes in turn.
	[Fact]
	public void CyclerTurnsPowerOnAndOffInTurn()
	{
		EngineHost.Reset();
		PowerCycler cycler = null;
		EngineHost.Build(() => {
			cycler = Layouts.Make<PowerCycler>("Cycler");
			// The keys (0,0), (1,1), (2,0) repeat every 2 s. Sampled at 1, 2, 3 and 4 s, the curve
			// reads 1, 0, 1, 0, which the test expects as on, off, on, off.
			cycler.powerCycle = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f), new Keyframe(2f, 0f)) { postWrapMode = WrapMode.Loop };
		});
		bool[] seen = new bool[4];
		for (int i = 0; i < 4; i++) {
			EngineHost.Run(1f);
			seen[i] = cycler.HasPower();
		}
		Assert.Equal(new[] { true, false, true, false }, seen);
	}

	[Fact]
	public void CapacitorChargesThroughSplitterHoldsThenDischarges()
	{
		EngineHost.Reset();
		PowerCapacitor source = null, target = null;
		PowerSplitter splitter = null;
		EngineHost.Build(() => {
			source = Layouts.Make<PowerCapacitor>("source");
			// The source starts powered with no fill time. The target charges at 2 per second, so
			// from empty it reaches the full charge of 1 in 0.5 s.
			source.startPowered = true;
			source.minimumFillTime = 0;
			target = Layouts.Make<PowerCapacitor>("target");
			target.chargeSpeed = 2;
			target.dischargeSpeed = 1;
			target.minimumFillTime = 0.5f;
			splitter = Layouts.Make<PowerSplitter>("splitter");
			splitter.inputs = new[] { source.gameObject };
			splitter.outputs = new[] { target.gameObject };
		});
		EngineHost.Frame();
		// One frame later the target is already receiving but not yet powered. 0.6 s later it has
		// power.
		Assert.True(target.IsReceivingPower);
		Assert.False(target.HasPower());
		EngineHost.Run(0.6f);
		Assert.True(target.HasPower());

		// Once cut off, the target still holds full charge 0.3 s later. By 0.8 s it has discharged
		// partway and lost power.
		target.SetPower(false);
		EngineHost.Run(0.3f);
		Assert.Equal(1f, target.charge);
		EngineHost.Run(0.5f);
		Assert.InRange(target.charge, 0.1f, 0.9f);
		Assert.False(target.HasPower());
		Assert.Empty(EngineHost.Errors);
	}

	// An empty output slot is passed over.
	[Fact]
	public void SplitterNeedsEveryInputUnlessTold()
	{
		EngineHost.Reset();
		PowerCapacitor on = null, off = null, output = null;
		PowerSplitter splitter = null;
		EngineHost.Build(() => {
			on = Layouts.Make<PowerCapacitor>("on");
			on.startPowered = true;
			off = Layouts.Make<PowerCapacitor>("off");
			output = Layouts.Make<PowerCapacitor>("out");
			splitter = Layouts.Make<PowerSplitter>("splitter");
			splitter.inputs = new[] { on.gameObject, off.gameObject };
			// Only one of the two inputs is on, so a splitter needing all of its inputs passes
			// nothing on.
			splitter.outputs = new[] { null, output.gameObject };
		});
		EngineHost.Frame();
		Assert.False(splitter.HasPower());
		Assert.False(output.IsReceivingPower);

		// The lowered requirement takes effect on UpdateStatus with no frame run, and the one live
		// input then reaches the output.
		splitter.requireAllInputs = false;
		splitter.UpdateStatus();
		Assert.True(output.IsReceivingPower);
	}

	// A capsule that starts on a shelf a cut has slid lets its critter go where it sat.
	[Fact]
	public void CapsuleCritterLeavesWhereItSatAfterACut()
	{
		Load();
		SplittableMesh shelf = null;
		// The shelf is a 1 x 0.2 block at (6, 2), right of the cut at x = 0.5 that the two drags
		// make and slide.
		EngineHost.Build(() => shelf = Layouts.Block("Shelf", new Rect(0f, 0f, 1f, 0.2f), new Vector3(6f, 2f, 0f)));
		Drag(new Vector2(0.5f, 8f), new Vector2(0.5f, -8f));
		Drag(new Vector2(5f, -6f), new Vector2(5f, -4f));
		CritterCapsule capsule = null;
		WalkyDude dude = ObjectRegistry.friendlyCritters[0];
		EngineHost.Build(() => {
			capsule = Layouts.Make<CritterCapsule>("Capsule");
			capsule.critter = dude;
			capsule.critterList = new System.Collections.Generic.List<WalkyDude>();
			// The centre is taken from the shelf's position after the slide, 0.5 right and 0.6 up,
			// and parented to the shelf. It therefore differs from the unslid (6.5, 2.6).
			capsule.center = Layouts.Empty("Center", shelf.transform, shelf.transform.position + new Vector3(0.5f, 0.6f));
			capsule.spineAnim = Layouts.Skeleton("Spine", capsule.transform, "open", "close");
			capsule.openAnimName = "open";
			capsule.closeAnimName = "close";
		});
		EngineHost.Frame();
		Assert.NotEqual(new Vector3(6.5f, 2.6f), capsule.center.position);
		capsule.SetPower(false);
		// Up to 300 frames are run, stopping early once the critter leaves its prison state.
		for (int i = 0; i < 300 && dude.currentState is CritterPrisonState; i++) EngineHost.Frame();

		Assert.Same(dude.waitState, dude.currentState);
		// The critter ends up waiting at the capsule centre, checked to two places in x and one in
		// y.
		Assert.Equal(capsule.center.position.x, dude.xform.position.x, 2);
		Assert.Equal(capsule.center.position.y, dude.xform.position.y, 1);
		Assert.Empty(EngineHost.Errors);
	}

	// A critter in an arc shakes for its electrocution time and dies, also where the level has no electrocution sound.
	[Fact]
	public void ArcElectrocutesCritterToDeath()
	{
		Load();
		EngineHost.Build(() => {
			// With instant kills off, the first critter is expected in the electrocuted state
			// after 1 s and dead 3 s later.
			ArcSource(-10f, 0f).allowInstaKill = false;
		});
		// The loop sound is cleared after the build and before any frame runs.
		AudioLibrary.instance.critterElectrocutionLoop = null;
		WalkyDude dude = ObjectRegistry.friendlyCritters[0];
		EngineHost.Run(1f);
		Assert.Same(dude.electrocutedState, dude.currentState);
		EngineHost.Run(3f);

		Assert.True(dude.isDead);
		Assert.Empty(EngineHost.Errors);
	}

	// A node destroyed while an arc reaches it takes its arcs along: the source's and the electricity manager's.
	[Fact]
	public void DestroyedNodeLeavesNoArcs()
	{
		Load();
		PowerWirelessConnection node = null;
		EngineHost.Build(() => {
			ArcSource(-4f, 6f);
			node = Node(-2f, 6f);
			Layouts.Make<ElectricityManager>("Electricity");
		});
		EngineHost.Run(0.5f);
		Assert.True(node.HasPower());
		// Before the destroy, at least one arc visual has no parent. Afterwards, no arc visuals of
		// any kind may remain.
		Assert.Contains(Object.FindObjectsOfType<ElectricityArcVisuals>(), a => a.transform.parent == null);

		Object.Destroy(node.gameObject);
		EngineHost.Run(0.5f);
		Assert.Empty(Object.FindObjectsOfType<ElectricityArcVisuals>());
		Assert.Empty(EngineHost.Errors);
	}

	// A switch that starts without power puts its target in the unpowered state.
	[Fact]
	public void UnpoweredSwitchTurnsItsTargetOffAtStart()
	{
		EngineHost.Reset();
		Switchable target = null;
		EngineHost.Build(() => {
			target = Layouts.Make<Switchable>("Target");
			// The switch is given only a default target, and a single frame must leave that target
			// inactive.
			Layouts.Make<PoweredSwitch>("Switch").defaultTarget = target;
		});
		EngineHost.Frame();
		Assert.False(target.IsActive);
	}

	// A robot critter that starts charged but unpowered runs down and stops.
	[Fact]
	public void ChargedRobotWithoutPowerRunsDown()
	{
		Load();
		PoweredCritter robot = null;
		EngineHost.Build(() => {
			// A new critter on the ledge at x -9 needs power, and its skeleton gets a 0.5 s
			// disabled animation. The robot starts at half charge with nothing feeding it.
			WalkyDude dude = NewCritter(new Vector3(-9f, -2.6f));
			dude.needsPower = true;
			dude.brent.skeletonData.AddAnimation("disabled", 0.5f);
			robot = dude.gameObject.AddComponent<PoweredCritter>();
			robot.dude = dude;
			robot.spineAnim = dude.brent;
			robot.chargeAnim = "idle";
			robot.currentCharge = 0.5f;
		});
		EngineHost.Run(1.5f);

		// After 1.5 s the charge has run down to 0, and the critter is in the robot's unpowered
		// state.
		Assert.Equal(0f, robot.currentCharge);
		Assert.Same(robot.unpoweredState, robot.dude.currentState);
		Assert.Empty(EngineHost.Errors);
	}
}
