using UnityEngine;
using Xunit;
using static Setup;

// Water and force areas in the example's shared level, with one of its critters walking into them.
public class WaterTests
{
	// A basin 4 wide (x 29..33) between banks with tops at y = -2 and -2.6.
	static void Basin()
	{
		Layouts.Block("LeftBank", new Rect(24f, -6f, 5f, 4f));
		Layouts.Block("RightBank", new Rect(33f, -6f, 5f, 3.4f));
		Layouts.Block("Bottom", new Rect(29f, -6f, 4f, 1f));
	}

	// The basin filled with water up to y = -2.3, over the lower bank's top; its flow shown by a current helper.
	static WaterArea Pool()
	{
		Basin();
		var water = Layouts.Area<WaterArea>("Water", new Rect(29f, -5f, 4f, 2.7f));
		water.force = new Vector2(0f, 15f);
		water.splashEffect = EngineHost.CreatePrefab("Splash", null);
		var current = water.gameObject.AddComponent<WaterCurrentHelper>();
		current.forceArea = water;
		current.polyGenerator = water.gameObject.AddComponent<PolygonGenerator>();
		return water;
	}

	[Fact]
	public void CritterJumpsIntoWaterSwimsAcrossAndClimbsOut()
	{
		Load();
		WaterArea water = null;
		EngineHost.Build(() => water = Pool());
		WalkyDude dude = Critter(27f, -1.6f);
		EngineHost.Run(7f);
		Assert.True(dude.isInWater);
		Assert.Equal(dude.swimAnimName, dude.brent.AnimationName);
		Assert.Same(dude, Assert.Single(water.occupantList));
		Assert.InRange(dude.xform.position.y, -2.6f, -2f);

		EngineHost.Run(3f);
		Assert.False(dude.isInWater);
		Assert.Equal(dude.walkAnimName, dude.brent.AnimationName);
		Assert.Empty(water.occupantList);
		Assert.True(dude.xform.position.x > 33.5f);
		Assert.True(dude.isOnGround);
		Assert.Empty(EngineHost.Errors);
	}

	// A pad that sets a critter's speed once as it steps on, and turns it round.
	[Fact]
	public void ForceAreaLaunchesACritterAndTurnsIt()
	{
		Load();
		EngineHost.Build(() => {
			Layouts.Block("Floor", new Rect(24f, -3f, 16f, 1f));
			var pad = Layouts.Area<ForceArea>("Pad", new Rect(30f, -2f, 1f, 1f));
			pad.continuous = false;
			pad.setAbsoluteVelocity = true;
			pad.forceMode = ForceMode2D.Impulse;
			pad.force = new Vector2(0f, 8f);
			pad.forceCritterDirection = true;
			pad.critterDirection = WalkyDude.Direction.Left;
		});
		WalkyDude dude = Critter(28f, -1.6f);
		float top = float.MinValue;
		for (int i = 0; i < 360; i++) {
			EngineHost.Frame();
			top = Mathf.Max(top, dude.xform.position.y);
		}
		Assert.InRange(top, 1f, 2f);
		Assert.Equal(WalkyDude.Direction.Left, dude.direction);
		Assert.True(dude.xform.position.x < 29f);
		Assert.True(dude.isOnGround);
		Assert.Empty(EngineHost.Errors);
	}

	// Particles fill the basin's part of the rectangle (the banks left out); a critter dropped in floats and swims.
	[Fact]
	public void CritterDroppedIntoParticleWaterSwims()
	{
		Load();
		EngineHost.Build(() => {
			Basin();
			var query = GameController.instance.colliderQuerySystem = Layouts.Make<ColliderQuerySystem>("Query");
			query.gameObject.layer = Layers.UNSPLIT_WORLD_INT;
			query.queryLayerMask.value = 1 << Layers.UNSPLIT_WORLD_INT;
			query.colliderLayerMask.value = 1 << Layers.WORLD_INT;
			query.splitManager = GameController.instance.splitManager;
			var fluid = Layouts.Make<RectTransform>("Fluid").gameObject.AddComponent<WaterTest>();
			fluid.transform.position = new Vector3(31f, -3.7f);
			((RectTransform)fluid.transform).sizeDelta = new Vector2(5.9f, 2.4f);
			fluid.splashPrefab = EngineHost.CreatePrefab("Splash", null);
			fluid.prefab = EngineHost.CreatePrefab("Drop", go => {
				go.AddComponent<Rigidbody2D>();
				go.AddComponent<CircleCollider2D>().radius = 0.25f;
				go.AddComponent<TestWaterParticle>().spr = go.AddComponent<tk2dSprite>();
			});
		});
		WalkyDude dude = Critter(31f, -1f);
		EngineHost.Run(4f);
		Assert.Equal(8 * 5, UnityEngine.Object.FindObjectsOfType<TestWaterParticle>().Length);
		Assert.True(dude.isInWater);
		Assert.Equal(dude.swimAnimName, dude.brent.AnimationName);
		Assert.InRange(dude.xform.position.y, -2.8f, -1.8f);
		Assert.False(dude.isDead);
		Assert.Empty(EngineHost.Errors);
	}

	// The play box's motion blows ropes the other way.
	[Fact]
	public void WindBlowsAHangingRopeAgainstTheMotion()
	{
		Load();
		Rope rope = null;
		WindManager wind = null;
		EngineHost.Build(() => {
			rope = SoftRope(new Vector3(10f, 4f), null);
			wind = Layouts.Make<WindManager>("Wind");
		});
		EngineHost.Run(1f);
		Assert.InRange(rope.EndPoint.x, 9.8f, 10.2f);
		for (int i = 0; i < 60; i++) {
			wind.ApplyWind(new Vector3(20f, 0f), 1f, 5f);
			EngineHost.Frame();
		}
		Assert.True(rope.EndPoint.x < 8f);
		Assert.Empty(EngineHost.Errors);
	}
}
