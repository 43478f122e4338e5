using System;
using UnityEngine;
using Xunit;
using static Setup;

// Critters on the example's first level (Layouts: a ledge at y = -3 ending at x = 1, the ship's ground 2 units
// below it, critters walking right on the ledge), played as a level marker plays it.
public class CritterTests
{
	// The first level with what layout adds; only its lead critter is left to play it (the others would bump into it).
	static WalkyDude Play(Action layout = null)
	{
		Setup.Boot();
		GameController.PlayLevel(Globals.instance.FirstLevel);
		EngineHost.Frame();
		if (layout != null) EngineHost.Build(layout);
		var critters = ObjectRegistry.friendlyCritters;
		while (critters.Count > 1) UnityEngine.Object.DestroyImmediate(critters[0].gameObject);
		return critters[0];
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

	// It turns on sensing the wall, before touching it (at x = -6 - radius 0.4).
	[Fact]
	public void CritterTurnsAroundAtAWall()
	{
		WalkyDude dude = Play(() => Layouts.Block("Wall", new Rect(-6f, -3f, 1f, 2f)));
		float maxX = RunTrackingX(dude, 10f);

		Assert.InRange(maxX, -7f, -6.45f);
		Assert.Equal(WalkyDude.Direction.Left, dude.direction);
		Assert.True(dude.xform.position.x < -8f);
		Assert.Empty(EngineHost.Errors);
	}

	// Cutting and sliding the ledge onto the ground then brings it home (FlowTests).
	[Fact]
	public void CritterTurnsAtTheLedgeItCannotHopOrJumpDown()
	{
		WalkyDude dude = Play();
		float maxX = RunTrackingX(dude, 16f);

		Assert.True(maxX < 1f);
		Assert.Equal(WalkyDude.Direction.Left, dude.direction);
		Assert.Equal(-2.6f, dude.xform.position.y, 2);
		Assert.False(dude.isDead);
		Assert.Equal(0, GameController.instance.numCrittersHome);
		Assert.False(GameModel.instance.HasCompletedLevel("F1"));
		Assert.Empty(EngineHost.Errors);
	}

	[Fact]
	public void CritterThatCanHopGapsHopsDownToTheGroundAndWalksIntoTheShip()
	{
		WalkyDude dude = Play();
		dude.canHopGaps = true;
		dude.config.gapHopDistance = 2.5f;
		EngineHost.Run(15f);
		Assert.True(dude.xform.position.x > 1f);
		Assert.Equal(-4.6f, dude.xform.position.y, 2);
		Assert.Same(dude.walkState, dude.currentState);
		Assert.False(GameModel.instance.HasCompletedLevel("F1"));

		EngineHost.Run(6f);
		GameController game = GameController.instance;
		Assert.Equal(1, game.numCrittersHome);
		Assert.Single(game.spaceship.shipDudes);
		Assert.Empty(ObjectRegistry.friendlyCritters);
		Assert.True(GameModel.instance.HasCompletedLevel("F1"));
		Assert.Empty(EngineHost.Errors);
	}

	// The restart that follows is FlowTests' DeadCritterRestartsTheLevel.
	[Fact]
	public void CritterWalkingIntoADeathAreaDiesAndTheLevelIsLost()
	{
		WalkyDude dude = Play(() => Layouts.Area<DeathArea>("Death", new Rect(-7f, -3f, 1f, 1f)));
		EngineHost.Run(8f);

		GameController game = GameController.instance;
		Assert.True(dude.isDead);
		Assert.Equal(1, game.numCrittersDead);
		Assert.True(game.losing);
		Assert.Equal(0, game.numCrittersHome);
		Assert.Empty(EngineHost.Errors);
	}

	[Fact]
	public void CritterOnASplitPieceMovesWithIt()
	{
		WalkyDude dude = Play();
		EngineHost.Run(4f);
		Vector3 before = dude.xform.position;
		Drag(new Vector2(-5f, 3f), new Vector2(-5f, -7f), Tick, Tick);
		EngineHost.Run(0.5f);
		Drag(new Vector2(-3f, -3.3f), new Vector2(-3f, -1.3f), Tick, Tick);
		EngineHost.Run(1.5f);

		SplitData split = GameController.instance.splitManager.CurrentSplit;
		Assert.True(split.locked);
		Assert.True(Mathf.Abs(split.leftOffset.y) > 0.3f);
		Assert.Equal(before.y + split.leftOffset.y, dude.xform.position.y, 1);
		Assert.True(dude.isOnGround);
		Assert.Empty(EngineHost.Errors);
	}
}
