/*
 * Pushes critters inside a tracked area, either once on entry or on every physics step while they
 * stay inside, and can also force their walking direction. Each FixedUpdate drops dead or
 * destroyed occupants, then tests every enabled registered critter, so the base class can report
 * entry, presence and exit.
 */
using UnityEngine;

public class ForceArea : BaseTrackedArea<WalkyDude>
{
	public ForceMode2D forceMode;
	public bool setAbsoluteVelocity;
	public Vector2 force = new Vector2(0f, 1f);
	public bool continuous = true;
	public bool forceCritterDirection;
	public WalkyDude.Direction critterDirection;

	void FixedUpdate()
	{
		// Iterates backwards, so removing an entry doesn't skip the next one.
		for (int i = occupantList.Count - 1; i >= 0; i--)
		{
			WalkyDude dude = occupantList[i];

			if (dude == null || dude.isDead)
			{
				this.RemoveObject(dude);
			}
		}

		for (int i = 0; i < ObjectRegistry.allCritters.Count; i++)
		{
			WalkyDude dude = ObjectRegistry.allCritters[i];
			if (!dude.enabled)
			{
				continue;
			}
			// The radius is shrunk by 0.1, so a critter must overlap the area slightly before it
			// counts.
			this.TrackCircularObject(dude.xform.position, dude.radius - 0.1f, dude);
		}
	}

	public virtual void ApplyForce(Rigidbody2D body)
	{
		if (setAbsoluteVelocity)
		{
			// Clearing the velocity first makes the force set the motion instead of adding to it.
			body.velocity = Vector2.zero;
		}
		body.AddForce(force, forceMode);
	}

	protected override void ObjectEntered(WalkyDude obj)
	{
		if (!continuous) ApplyForce(obj.body);
		ApplyDirection(obj);
	}

	protected override void ObjectExited(WalkyDude obj)
	{
	}

	protected override void ObjectInside(WalkyDude obj)
	{
		if (continuous) ApplyForce(obj.body);
		ApplyDirection(obj);
	}

	public void ApplyDirection(WalkyDude dude)
	{
		if (forceCritterDirection)
		{
			dude.SetDirection(critterDirection);
		}
	}

	protected override Color GetDefaultColor()
	{
		return Color.blue;
	}
}
