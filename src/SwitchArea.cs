/*
 * A switch area that critters trigger, driving Switchable targets and reporting power. FixedUpdate
 * prunes dead occupants, tracks critters with an extra radius and turns occupancy changes into
 * OnEnter and OnExit for subclasses. Subclasses call SetActivated, which runs each target's
 * activate or deactivate action and ShowState only when the state really changes.
 */
using UnityEngine;

public class SwitchArea : BaseTrackedArea<WalkyDude>, IPowerSource
{
	public enum ActionType
	{
		Toggle,
		SwitchOn,
		SwitchOff,
		None,
		DisableGameObject,
	}

	[System.Serializable]
	public struct SwitchTarget
	{
		public Switchable switchable;
		public ActionType activateAction;
		public ActionType deactivateAction;
	}

	protected bool isActivated;
	protected bool isInside;
	public bool staySwitched;

	[Tooltip("If switch is used for power generation, it will generate power when NOT active if this is set.")]
	public bool invertPowerGeneration;
	public bool dudesCanTrigger = true;

	[Tooltip("Adding more radius to each object will make it collide with objects from that much farther away.")]
	public float extraRadius = 0.01f;

	public SwitchTarget[] targets;

	void FixedUpdate()
	{
		for (int i = occupantList.Count - 1; i >= 0; i--)
		{
			WalkyDude dude = occupantList[i];

			if (dude == null || dude.isDead)
			{
				this.RemoveObject(dude);
			}
		}

		if (dudesCanTrigger)
		{
			for (int i = 0; i < ObjectRegistry.allCritters.Count; i++)
			{
				WalkyDude dude = ObjectRegistry.allCritters[i];
				if (!dude.enabled)
				{
					continue;
				}
				this.TrackCircularObject(dude.xform.position, dude.radius + extraRadius, dude);
			}
		}

		// Fires only on transitions between empty and occupied, not once per occupant.
		if (numOccupants > 0 && !isInside)
		{
			isInside = true;
			OnEnter();
		}
		else if (numOccupants == 0 && isInside)
		{
			isInside = false;
			OnExit();
		}
	}

	public bool HasPower()
	{
		// With invertPowerGeneration set, an inactive switch supplies power.
		return invertPowerGeneration ? !isActivated : isActivated;
	}

	protected override Color GetDefaultColor()
	{
		return Color.yellow;
	}

	protected virtual void OnEnter()
	{
	}

	protected virtual void OnExit()
	{
	}

	protected void Activate()
	{
		if (!isActivated)
		{
			isActivated = true;
			ActivateTargets(targets);
			ShowState(true);

			if (staySwitched)
			{
				// A stay-switched area disables itself, which stops its FixedUpdate and Update and
				// turns Deactivate into a no-op, so it stays on.
				enabled = false;
			}
		}
	}

	protected void Deactivate()
	{
		//if we're not enabled, we can't be deactivated :3
		if (!enabled)
		{
			return;
		}
		
		if (staySwitched && isActivated)
		{
			return;
		}

		if (isActivated)
		{
			isActivated = false;
			DeactivateTargets(targets);
			ShowState(false);
		}
	}

	protected void SetActivated(bool val)
	{
		if (val)
		{
			Activate();
		}
		else
		{
			Deactivate();
		}
	}

	public static void ActivateTargets(SwitchTarget[] targets)
	{
		foreach (SwitchTarget target in targets)
		{
			SwitchArea.TriggerAction(target.switchable, target.activateAction);
		}
	}

	public static void DeactivateTargets(SwitchTarget[] targets)
	{
		foreach (SwitchTarget target in targets)
		{
			SwitchArea.TriggerAction(target.switchable, target.deactivateAction);
		}
	}

	/// <summary>
	/// None or a null target does nothing; DisableGameObject deactivates the target's whole
	/// GameObject.
	/// </summary>
	public static void TriggerAction(Switchable target, ActionType actionType)
	{
		if (actionType == ActionType.None || target == null)
		{
			return;
		}

		switch (actionType)
		{
			case ActionType.Toggle:
			{
				target.SwitchToggle();
				break;
			}
			case ActionType.SwitchOn:
			{
				target.SwitchOn();
				break;
			}
			case ActionType.SwitchOff:
			{
				target.SwitchOff();
				break;
			}
			case ActionType.DisableGameObject:
			{
				target.gameObject.SetActive(false);
				break;
			}
		}
	}

	protected virtual void ShowState(bool val)
	{
	}

	public override void OnDrawGizmosSelected()
	{
		foreach (SwitchTarget target in targets)
		{
			if (target.switchable == null)
			{
				continue;
			}

			Gizmos.color = Color.magenta;
			Gizmos.DrawLine(transform.position.AddZ(1f), target.switchable.transform.position.AddZ(1f));
		}
	}
}
