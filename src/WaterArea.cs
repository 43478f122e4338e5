/*
 * A water volume built on ForceArea that marks critters as in water, plays splash sounds and
 * spawns splash effects on entry and exit, and weakens the push near the surface.
 */
using UnityEngine;

public class WaterArea : ForceArea
{
	public GameObject splashEffect;

	public float surfaceForceScaler = 0.5f;

	protected override void Awake()
	{
		base.Awake();
	}

	protected override void ObjectEntered(WalkyDude obj)
	{
		base.ObjectEntered(obj);
		bool wasInWater = obj.isInWater;
		obj.SetInWater(true);

		// A critter in its level-start state moving slower than 0.1 enters without a splash.
		bool startedNotUsingTurbo = obj.currentState is CritterLevelStartState ? obj.body.velocity.magnitude < 0.1f : false;

		if (obj.isInWater && !wasInWater && !startedNotUsingTurbo)
		{
			MakeSplash(obj.body, true);
		}
	}

	protected override void ObjectExited(WalkyDude obj)
	{
		base.ObjectExited(obj);
		bool wasInWater = obj.isInWater;
		obj.SetInWater(false);

		if (!obj.isInWater && wasInWater)
		{
			MakeSplash(obj.body, false);
		}
	}

	/// <summary>
	/// Replaces the base step: force is applied every tick whatever continuous says, and direction
	/// isn't forced. With the center outside the area only the edge overlaps, so the force is
	/// scaled; (0,1) at 0.5 gives (0,0.5).
	/// </summary>
	protected override void ObjectInside(WalkyDude obj)
	{
		var localForce = this.force;

		if (IsPointInside(obj.xform.position))
		{
			obj.deepInWater++;
		}
		else
		{
			localForce *= this.surfaceForceScaler;

			// deepInWater counts consecutive ticks with the center submerged; surfacing after more
			// than 20 of them makes a splash.
			if (obj.deepInWater > 20)
			{
				MakeSplash(obj.body, false);
			}

			obj.deepInWater = 0;
		}

		obj.body.AddForce(localForce, forceMode);
	}

	public void MakeSplash(Rigidbody2D body, bool entering = true)
	{
		WalkyDude dude = body.GetComponent<WalkyDude>();
		if (entering)
		{
			dude.SFXTrigger(dude.soundConfig.critterSpashBig);
		}
		else
		{
			dude.SFXTrigger(dude.soundConfig.critterSpashSmall);
		}

		Vector3 splashPos = body.transform.position;
		splashPos = GetClosestPointToArea(splashPos);

		// Rotated from the velocity angle by +90 degrees on entry and -90 on exit.
		GameObject newSplash = GameObject.Instantiate(splashEffect, splashPos, Quaternion.AngleAxis(Extensions.VectorToDeg(body.velocity) + 90f * (entering ? 1 : -1), Vector3.forward));
	}
}
