/*
 * Tests beam turrets on the shared level, building them in code. Turret places one at a point with
 * its aimer turned by an angle, a beam mesh, a mask of the world and critter layers, a range of 20
 * and up to 3 reflections. The tests check where a beam ends, what it powers or kills, how it
 * follows a changed angle and how it crosses a held cut.
 */
using UnityEngine;
using Xunit;
using static Setup;

// Beam turrets on the example's shared level, their beams traced by the physics queries.
public class LaserTests
{
	static BeamTurret Turret(float x, float y, float aim)
	{
		var turret = Layouts.Make<BeamTurret>("Turret");
		turret.transform.position = new Vector3(x, y, 0f);
		turret.beamMesh = turret.gameObject.AddComponent<MeshFilter>();
		turret.aimer = Layouts.Empty("Aimer", turret.transform, turret.transform.position);
		turret.aimer.rotation = Quaternion.Euler(0f, 0f, aim);
		// The beam's raycasts hit only the world and critter layers. << binds tighter than |, so
		// both bits are set.
		turret.raycastLayerMask.value = 1 << Layers.WORLD_INT | 1 << Layers.CRITTER_INT;
		turret.range = 20f;
		turret.maxReflections = 3;
		turret.surfaceSoundSpeed = new SoundSpeedModifier();
		return turret;
	}

	[Fact]
	public void BeamReflectsOffMirrorIntoOutletThatPowersItsTarget()
	{
		Load();
		Switchable turret = null;
		LaserOutlet outlet = null;
		Powered target = null;
		EngineHost.Build(() => {
			// Aimed at -90 from (-6, 2), the beam heads right along y = 2 into the mirror at the
			// origin. The mirror is turned 45 degrees toward the dish, whose 1 x 1 block is
			// centred at y = 6.
			turret = Turret(-6f, 2f, -90f).gameObject.AddComponent<Switchable>();
			SplittableMesh mirror = Layouts.Block("Mirror", new Rect(-1f, -0.1f, 2f, 0.2f), new Vector3(0f, 2f, 0f));
			mirror.isReflective = true;
			mirror.transform.rotation = Quaternion.Euler(0f, 0f, 45f);
			SplittableMesh dish = Layouts.Block("Dish", new Rect(-0.5f, -0.5f, 1f, 1f), new Vector3(0f, 6f, 0f));
			dish.transform.rotation = Quaternion.Euler(0f, 0f, 180f);
			outlet = dish.gameObject.AddComponent<LaserOutlet>();
			outlet.spineAnim = Layouts.Skeleton("Spine", dish.transform, "charge", "charge_loop", "glow_loop", "glow_end");
			outlet.spineAnim.gameObject.AddComponent<SplittableMesh>();
			dish.gameObject.AddComponent<LaserOutletTarget>().outlet = outlet;
			outlet.powerTarget = target = Layouts.Make<Powered>("Target");
		});
		// After 0.5 s the outlet has power but its target does not yet. By 1.5 s the target is
		// powered, and the beam ends at the dish's lower face, 6 - 0.5 = 5.5.
		EngineHost.Run(0.5f);
		Assert.True(outlet.hasPower);
		Assert.False(target.IsPowered);
		EngineHost.Run(1f);
		Assert.True(target.IsPowered);
		Assert.Equal(5.5f, turret.GetComponent<BeamTurret>().endpoint.y, 3);

		// Switching the turret off must drain both the outlet and its target within 1.5 s.
		turret.SwitchOff();
		EngineHost.Run(1.5f);
		Assert.False(outlet.HasPower());
		Assert.False(target.IsPowered);
		Assert.Empty(EngineHost.Errors);
	}

	[Fact]
	public void CritterWalkingIntoTheBeamDies()
	{
		Load();
		// Within 6 s a critter walking the shared level reaches the beam, dies, and puts the
		// controller into losing.
		EngineHost.Build(() => Turret(-9f, 2f, 180f));
		EngineHost.Run(6f);
		Assert.Contains(ObjectRegistry.friendlyCritters, c => c.isDead);
		Assert.True(GameController.instance.losing);
	}

	// The turret's angle changed in play turns its aimer, and the beam with it (angle 180 aims up).
	[Fact]
	public void ChangedAngleTurnsTheBeam()
	{
		Load();
		BeamTurret turret = null;
		EngineHost.Build(() => {
			turret = Turret(-6f, 2f, -90f);
			turret.aimer.gameObject.AddComponent<SplittableMesh>();
		});
		EngineHost.Run(0.5f);
		// At -90 the beam first reaches past x = -5. After the angle is set to 180, it must end
		// above y = 2.5 at the turret's own x of -6.
		Assert.True(turret.endpoint.x > -5f);
		turret.angle = 180f;
		EngineHost.Run(0.5f);

		Assert.Equal(-6f, turret.endpoint.x, 2);
		Assert.True(turret.endpoint.y > 2.5f);
		Assert.Empty(EngineHost.Errors);
	}

	// While a cut is held open, a beam reaching the gap goes on from its far edge as if the gap were closed.
	[Fact]
	public void BeamJumpsTheGapOfAHeldCut()
	{
		Load();
		BeamTurret turret = null;
		EngineHost.Build(() => {
			turret = Turret(-6f, -1f, -60f);
			Layouts.Block("Wall", new Rect(5f, 0f, 1f, 10f));
		});
		EngineHost.Run(4f);
		// The first drag is a full vertical cut at x = 0.5. The second drag passes -1, and the
		// split it leaves must show a gap wider than 0.1 between its right and left tangent
		// shifts.
		Drag(new Vector2(0.5f, 8f), new Vector2(0.5f, -8f));
		Drag(new Vector2(5f, -6f), new Vector2(5f, -5f), -1);

		SplitData split = GameController.instance.splitManager.CurrentSplit;
		BeamTurret.BeamInstance first = turret.beamInstances[0];
		float gap = split.rightTangentShift.x - split.leftTangentShift.x;
		Assert.True(first.crossedSplit && gap > 0.1f);
		// The first beam segment ends at the cut's left edge, 0.5 plus the left shift. The beam
		// goes on to the wall at x = 5 moved by the right offset, and its height follows a tan 30
		// slope over the run less the gap.
		Assert.Equal(0.5f + split.leftTangentShift.x, first.endPos.x, 2);
		Vector3 end = turret.endpoint;
		Assert.Equal(5f + split.rightOffset.x, end.x, 2);
		Assert.Equal(first.startPos.y + (end.x - first.startPos.x - gap) * Mathf.Tan(30f * Mathf.Deg2Rad), end.y, 2);
		Assert.Empty(EngineHost.Errors);
	}
}
