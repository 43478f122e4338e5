/*
 * A lever switch that toggles when E is pressed while a critter stands in the area, with two
 * meshes showing the on and off states.
 */
using UnityEngine;

public class LeverSwitchArea : SwitchArea
{
	public SplittableMesh onLever;
	public SplittableMesh offLever;

	public bool initiallyActive;

	void Start ()
	{
		// Sets the starting state without triggering any targets.
		isActivated = initiallyActive;
		ShowState(isActivated);
	}

	protected override void OnEnter()
	{
	}

	protected override void OnExit()
	{
	}

	protected override void ShowState(bool val)
	{
		onLever.IsVisible = val;
		offLever.IsVisible = !val;
	}

	void Update()
	{
		if (isInside)
		{
			if (Input.GetKeyDown(KeyCode.E))
			{
				SetActivated(!isActivated);
			}
		}
	}
}
