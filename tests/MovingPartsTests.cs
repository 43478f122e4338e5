/*
 * Tests moving pieces added to the shared level: a platform on waypoints, one tilting through
 * zero, a switch-driven waypoint mover that toggles a gate, a teeter-totter and a cablecar. Lift
 * builds the common base, a platform whose child slab is a dynamic block. Each test then places a
 * critter or reads the slab's transform after running the engine for set times.
 */
using UnityEngine;
using Xunit;
using static Setup;

// Moving platforms, a teeter-totter and a cablecar added to the example's shared level.
public class MovingPartsTests
{
	// A platform driving a 4 x 0.5 slab (top at y) as its child.
	static MovingPlatform Lift(float x, float y)
	{
		var platform = Layouts.Make<MovingPlatform>("Lift");
		platform.transform.position = new Vector3(x, y);
		// The rect spans x -2 to 2 and y -0.5 to 0, so the slab's top lies at the platform's y.
		platform.target = Layouts.Block("Slab", new Rect(-2f, -0.5f, 4f, 0.5f), platform.transform.position, platform.transform);
		platform.target.isDynamic = true;
		return platform;
	}

	// The platform knocks the ground at the top (no sounds given) and goes on.
	[Fact]
	public void PlatformCarriesACritterAlongItsWaypoints()
	{
		Load();
		EngineHost.Build(() => {
			var platform = Lift(30f, -2f);
			// The single waypoint at (36, 1) is reached from the start at (30, -2) in a 2 s leg,
			// followed by a 1 s wait.
			platform.waypoints.Add(Layouts.Empty("Top", null, new Vector3(36f, 1f)));
			platform.tweenSettings = new SuperSimpleTweenSettings(2f, GoEaseType.Linear);
			platform.delayBetweenWaypoints = 1f;
			platform.impactGroundIndex.Add(1);
		});
		// The critter stands 0.4 above the slab top (-1.6 against -2). At 2.5 s the leg is done,
		// so it sits near x 36 and at 1 + 0.4 = 1.4 in y.
		WalkyDude dude = Critter(30f, -1.6f);
		EngineHost.Run(2.5f);
		Assert.InRange(dude.xform.position.x, 34f, 38f);
		Assert.InRange(dude.xform.position.y, 1.3f, 1.5f);

		// The last leg goes back to the start.
		EngineHost.Run(3f);
		// At 5.5 s the wait (2 to 3 s) and the 2 s return leg (3 to 5 s) are over, so the critter
		// stands back near x = 30 at -1.6.
		Assert.InRange(dude.xform.position.x, 28f, 32f);
		Assert.InRange(dude.xform.position.y, -1.7f, -1.5f);
		Assert.True(dude.isOnGround);
		Assert.Empty(EngineHost.Errors);
	}

	// Tilted across 0 degrees by its waypoint, the platform turns its slab with it in small steps.
	[Fact]
	public void PlatformTurnsItsSlabAcrossZeroInSmallSteps()
	{
		Load();
		MovingPlatform platform = null;
		EngineHost.Build(() => {
			platform = Lift(30f, -2f);
			platform.tweenRotation = true;
			platform.waypoints.Add(Layouts.Empty("Tilt", null, new Vector3(30f, -2f)));
			// The only waypoint sits at the start position but is turned -20 degrees, so only the
			// rotation changes. Unity reports that angle as 340 in eulerAngles.
			platform.waypoints[0].rotation = Quaternion.AngleAxis(-20f, Vector3.forward);
			platform.tweenSettings = new SuperSimpleTweenSettings(1f, GoEaseType.Linear);
			platform.delayBetweenWaypoints = 1f;
		});
		float largest = 0f;
		// Over 75 frames the largest per-frame deltaRotation is tracked. It must be non-zero yet
		// under 0.05, so crossing zero never wraps into one large jump.
		for (int i = 0; i < 75; i++) {
			EngineHost.Frame();
			largest = Mathf.Max(largest, Mathf.Abs(platform.deltaRotation));
		}
		Assert.Equal(340f, platform.target.xform.eulerAngles.z, 1);
		Assert.InRange(largest, 0.001f, 0.05f);
		Assert.Empty(EngineHost.Errors);
	}

	// Switched off, the mover runs back to its start and waits; on again, it runs to its end, where
	// the waypoint turns a gate.
	[Fact]
	public void SwitchedWaypointMoverReversesStopsAtItsEndsAndTriggersItsWaypoint()
	{
		Load();
		Switchable power = null;
		WaypointMover mover = null;
		PoweredRotation gate = null;
		EngineHost.Build(() => {
			var platform = Lift(30f, -2f);
			power = platform.gameObject.AddComponent<Switchable>();
			mover = platform.gameObject.AddComponent<WaypointMover>();
			// The mover does not loop, travels 3 units per second, and runs backward when
			// unpowered. The single waypoint at x = 36 is 6 units from the start, a 2 s run.
			mover.loop = false;
			mover.distancePerSecond = 3f;
			mover.inactiveMode = WaypointMover.Mode.Backwards;
			var end = Layouts.Make<MovingPlatformWaypoint>("End");
			end.transform.position = new Vector3(36f, -2f);
			mover.waypoints.Add(end);
			// The gate starts inactive. A toggle on entering the end waypoint turns it 90 degrees,
			// relative to its start, over 0.5 s.
			gate = Layouts.Block("Gate", new Rect(-0.25f, 0f, 0.5f, 3f), new Vector3(40f, -2f)).gameObject.AddComponent<PoweredRotation>();
			gate.target = gate.transform;
			gate.initiallyActive = false;
			gate.rotation = 90f;
			gate.isRelative = true;
			gate.tweenSettings = new SuperSimpleTweenSettings(0.5f, GoEaseType.Linear);
			end.enterSwitchTarget = gate;
			end.enterSwitchAction = SwitchArea.ActionType.Toggle;
		});
		Transform slab = mover.GetComponent<MovingPlatform>().target.xform;
		EngineHost.Run(1f);
		// After 1 s at 3 units/s the slab is near x = 33.
		Assert.InRange(slab.position.x, 32f, 34f);

		power.SwitchOff();
		// Switched off, the mover runs the 3 units back to 30 in 1 s and stalls there. The gate is
		// unturned because the end waypoint was never entered.
		EngineHost.Run(4f);
		Assert.Equal(30f, slab.position.x, 2);
		Assert.True(mover.IsStalled);
		Assert.Equal(0f, gate.transform.eulerAngles.z);

		power.SwitchOn();
		// Switched on again, the 6 units take 2 s. The mover stalls at the end, and the toggle has
		// turned the gate to 90.
		EngineHost.Run(4f);
		Assert.Equal(36f, slab.position.x, 2);
		Assert.True(mover.IsStalled);
		Assert.Equal(90f, gate.transform.eulerAngles.z, 1);
		Assert.Empty(EngineHost.Errors);
	}

	[Fact]
	public void TeeterTotterTiltsTowardItsRiderAndLevelsWhenItDies()
	{
		Load();
		TeeterTotterPlatform teeter = null;
		EngineHost.Build(() => {
			teeter = Layouts.Make<TeeterTotterPlatform>("Teeter");
			teeter.platform = Lift(30f, -2f);
		});
		// At x = 31.8 the critter stands 1.8 right of the pivot at 30. A tilt of 6 to 10 degrees
		// drops the slab's right end at local x 2 more than 0.4 below its left end.
		WalkyDude dude = Critter(31.8f, -1.6f);
		EngineHost.Run(1.5f);
		Transform slab = teeter.platform.target.xform;
		Assert.InRange(teeter.rotation, -10f, -6f);
		Assert.True(slab.TransformPoint(new Vector3(2f, 0f)).y < slab.TransformPoint(new Vector3(-2f, 0f)).y - 0.4f);
		Assert.Same(dude, Assert.Single(teeter.platform.dudes));

		// Once the rider dies, the dudes list empties and the teeter is back to level within 3 s.
		dude.Die(WalkyDude.DeathType.DeathArea);
		EngineHost.Run(3f);
		Assert.Empty(teeter.platform.dudes);
		Assert.Equal(0f, teeter.rotation, 1);
		Assert.Empty(EngineHost.Errors);
	}

	[Fact]
	public void CablecarTakesACritterAcrossToTheOtherStation()
	{
		Load();
		Cablecar car = null;
		EngineHost.Build(() => {
			// Two ground blocks, x 24 to 30 and x 34 to 40, leave a gap that the cable spans from
			// (30, -1) to (36, -1).
			Layouts.Block("Left", new Rect(24f, -3f, 6f, 1f));
			Layouts.Block("Right", new Rect(34f, -3f, 6f, 1f));
			var layer = Layouts.Make<BackgroundLayer>("Layer");
			layer.layerIndex = 0;
			layer.z = 0f;
			// The background layer sees only critters. Both stations share it and point back to
			// the car.
			layer.critterLayer.value = 1 << Layers.CRITTER_INT;
			car = Layouts.Make<Cablecar>("Cablecar");
			car.cable = SoftRope(new Vector3(30f, -1f), Layouts.Empty("End", null, new Vector3(36f, -1f)));
			car.cable.gameObject.AddComponent<LineRenderer>().gameObject.AddComponent<SimpleRopeRenderer>().startWidth = 0.2f;
			car.startArea = Layouts.Area<CablecarStationArea>("Station", new Rect(29f, -2f, 1f, 1.5f));
			car.endArea = Layouts.Area<CablecarStationArea>("Station", new Rect(34f, -2f, 2f, 1.5f));
			foreach (var station in new[] { car.startArea, car.endArea }) {
				station.cablecar = car;
				station.backgroundLayer = layer;
			}
			car.basketSprite = Layouts.Make<tk2dSprite>("Basket");
			car.basket = car.basketSprite.gameObject;
			car.basketCritterAnchor = Layouts.Empty("Seat", car.basket.transform);
		});
		// The critter starts at x 27 on the left block, left of the start station at x 29 to 30.
		WalkyDude dude = Critter(27f, -1.6f);
		EngineHost.Run(9f);
		// After 9 s the critter must be past the cable's end at 36, on the ground and walking. The
		// end station is active and the start station is not.
		Assert.True(dude.xform.position.x > 36f);
		Assert.True(dude.isOnGround);
		Assert.Same(dude.walkState, dude.currentState);
		Assert.True(car.endArea.active);
		Assert.False(car.startArea.active);
		LineRenderer line = car.cable.GetComponent<LineRenderer>();
		// The rope renderer keeps the 0.2 width and draws the cable's segment positions, checked
		// here at segment 3.
		Assert.Equal(0.2f, line.startWidth);
		Assert.Equal(car.cable.segments[3].Position, line.GetPosition(3));
		Assert.Empty(EngineHost.Errors);
	}
}
