using UnityEngine;
using Xunit;
using static Setup;

// Ropes hung in the example's shared level and cut the way the player cuts.
public class RopeTests
{
	static Rope Hang(float x, float y, int segments = 10)
	{
		Rope rope = SoftRope(new Vector3(x, y), null, segments);
		rope.cuttable = true;
		rope.gameObject.AddComponent<MeshFilter>();
		rope.gameObject.AddComponent<AdvancedRopeRenderer>();
		return rope;
	}

	// A dangler over a floor (top at y = -2) reaching down to a critter's middle, with its chomping skeleton.
	static StickyRope Dangler()
	{
		Layouts.Block("Floor", new Rect(24f, -3f, 12f, 1f));
		Rope rope = Hang(30f, 2f, 24);
		rope.settings.springLength = rope.settings.maxDist = 0.15f;
		var sticky = rope.gameObject.AddComponent<StickyRope>();
		sticky.rope = rope;
		sticky.autoResize = false;
		sticky.retractSpeed = 1f;
		sticky.shrinkSpeed = 2f;
		var anim = rope.gameObject.AddComponent<DanglerAnimation>();
		anim.stickyRope = sticky;
		anim.rope = rope;
		anim.spineAnim = Layouts.Skeleton("Spine", rope.transform, "idle", "reel", "chomp");
		return sticky;
	}

	[Fact]
	public void SwipeThroughARopeCutsItInTwo()
	{
		Load();
		Rope rope = null;
		EngineHost.Build(() => rope = Hang(10f, 4f));
		EngineHost.Run(3f);
		Assert.InRange(rope.EndPoint.y, -1f, -0.5f);

		Drag(new Vector2(6f, 2f), new Vector2(14f, 2f), Tick);
		Assert.Equal(2, ObjectRegistry.ropes.Count);
		Rope piece = ObjectRegistry.ropes.Find(r => r != rope);
		Assert.Equal(2f, rope.EndPoint.y, 1);
		Assert.Equal(2f, piece.StartPoint.y, 1);
		Assert.True(rope.HasAnchor);
		Assert.False(piece.HasAnchor);

		// The loose piece falls and is gone once it has faded.
		EngineHost.Run(3.5f);
		Assert.Same(rope, Assert.Single(ObjectRegistry.ropes));
		Assert.Empty(EngineHost.Errors);
	}

	[Fact]
	public void StickyRopeCatchesACritterReelsItInAndChompsIt()
	{
		Load();
		StickyRope sticky = null;
		EngineHost.Build(() => sticky = Dangler());
		WalkyDude dude = Critter(29f, -1.6f);
		EngineHost.Run(3.6f);
		Assert.Same(dude.RopeStuckState, dude.currentState);
		Assert.Same(dude, Assert.Single(sticky.capturedCritters).dude);
		Assert.True(dude.xform.position.y > -1.4f);

		EngineHost.Run(2.5f);
		Assert.True(dude.isDead);
		Assert.True(GameController.instance.losing);
		Assert.Empty(EngineHost.Errors);
	}

	// A cut between the anchor and a caught critter (the swiped line runs on across the level) lets it go.
	[Fact]
	public void CuttingAStickyRopeFreesItsCritter()
	{
		Load();
		StickyRope sticky = null;
		EngineHost.Build(() => {
			sticky = Dangler();
			sticky.retractOnCapture = false;
		});
		WalkyDude dude = Critter(29f, -1.6f);
		EngineHost.Run(3.6f);
		Assert.Same(dude.RopeStuckState, dude.currentState);

		Drag(new Vector2(-5f, 0.5f), new Vector2(5f, 0.5f), Tick);
		EngineHost.Run(2f);
		Assert.Same(dude.walkState, dude.currentState);
		Assert.Empty(sticky.capturedCritters);
		Assert.False(dude.isDead);
		Assert.True(dude.isOnGround);
		Assert.Empty(EngineHost.Errors);
	}
}
