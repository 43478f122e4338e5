using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using static Setup;

// The mothership's bridge on the example's layout: its crew pacing at their posts.
public class BridgeTests
{
	// Over 20 seconds each crew member walks about, facing its way, and never strays past its post's bounds.
	[Fact]
	public void CrewPacesAroundTheirPosts()
	{
		Load(Scenes.SHIPBRIDGE);
		ShippyDude[] crew = UnityEngine.Object.FindObjectsOfType<ShippyDude>();
		float[] last = Array.ConvertAll(crew, c => c.transform.localPosition.x);
		int steps = 0;
		for (int frame = 0; frame < 1200; frame++) {
			EngineHost.Frame();
			for (int i = 0; i < crew.Length; i++) {
				float x = crew[i].transform.localPosition.x;
				Assert.InRange(x, -crew[i].xConstraint, crew[i].xConstraint);
				if (Mathf.Abs(x - last[i]) > 1e-4f) {
					steps++;
					Assert.Equal(x < last[i], crew[i].spineAnim.skeleton.FlipX);
				}
				last[i] = x;
			}
		}

		Assert.True(steps > 100);
		Assert.Empty(EngineHost.Errors);
	}

	// Critters that board the landed ship join its crew, spread out evenly over its slots and get pumped for the takeoff.
	[Fact]
	public void BoardingCrittersJoinTheCrewInEvenSlots()
	{
		Load();
		EngineHost.Run(3f);
		for (int i = 0; i < 3; i++) ObjectRegistry.friendlyCritters[i].body.position = new Vector2(4f + i, -4.6f);
		Spaceship ship = GameController.instance.spaceship;
		EngineHost.Run(5f);
		Assert.Equal(3, ship.shipDudes.Count);
		List<float> xs = ship.shipDudes.ConvertAll(d => d.transform.localPosition.x);
		xs.Sort();
		Assert.Equal(new[] { -0.6f, 0f, 0.6f }, xs.ConvertAll(x => (float)Math.Round(x, 3)));
		Assert.DoesNotContain(ship.shipDudes, d => d.movingToSlot);

		EngineHost.Run(1f);
		Assert.All(ship.shipDudes, d => Assert.InRange(d.spineAnim.timeScale, 1.5f, 2.5f));
		Assert.Empty(EngineHost.Errors);
	}
}
