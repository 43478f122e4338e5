/*
 * Shows and hides a camera-reset button by scaling it in and out. It starts inactive at zero
 * scale, Show pops it up to full size, and Hide shrinks it and deactivates it once the shrink
 * ends. The tk2dUIItem's enabled flag doubles as the visible state.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

public class CameraButton : MonoBehaviour
{
	public tk2dUIItem uiItem;

	public tk2dUIItem UIItem
	{
		get
		{
			// Lazy lookup lets Awake use the item even when the field was left unassigned.
			if (uiItem == null)
			{
				uiItem = GetComponent<tk2dUIItem>();
			}

			return uiItem;
		}
	}

	private void Awake()
	{
        gameObject.SetActive(false);
        transform.localScale = Vector3.zero;
        UIItem.enabled = false;
	}

	public void OnPress()
	{
		GameController.instance.inputSystem.preventClick = true;
	}

	public void Show()
	{
		// Calls made while the button is already shown return here, so the pop-in tween is not
		// restarted.
		if (UIItem.enabled)
		{
			return;
		}

		gameObject.SetActive(true);
		UIItem.enabled = true;

		Go.killAllTweensWithTarget(transform);
		transform.TweenLocalScale(1f, 0.5f, GoEaseType.BackOut);
		foreach (Collider2D collider2D in GetComponentsInChildren<Collider2D>())
		{
			collider2D.enabled = true;
		}
	}

	public void Hide()
	{
		UIItem.enabled = false;

		Go.killAllTweensWithTarget(transform);
		// The object stays active until the shrink completes, while the colliders turn off at
		// once.
		transform.TweenLocalScale(0f, 0.25f, GoEaseType.SineIn).setOnCompleteHandler(x => gameObject.SetActive(false));

		foreach (Collider2D collider2D in GetComponentsInChildren<Collider2D>())
		{
			collider2D.enabled = false;
		}
	}

	public void ResetCamera()
	{
		// The tracker is re-enabled only when one exists, but the button hides either way.
		if (GameController.instance.critterTracker != null)
		{
			GameController.instance.disableCritterTracker = false;
            GameController.instance.critterTracker.ResetLockout();
		}

		Hide();
	}
}
