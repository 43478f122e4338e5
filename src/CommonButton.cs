/*
 * Gives a tk2d UI item press and hover feedback. It hooks the item's down, up, hover-over and
 * hover-out events, plays menu sounds, and tweens the target's scale to the configured multiple of
 * a base scale captured in Start. Scale tweens go through the Transform path only when the target
 * is a Transform, and through the sprite path otherwise. Tweens run independent of time scale, so
 * buttons still animate while time is stopped.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

public class CommonButton : MonoBehaviour
{
	public tk2dUIItem uiItem;
	public Transform targetXForm;
	public tk2dBaseSprite targetSprite;
	public tk2dTextMesh targetText;
	public CommonButtonSettings settings;

	private Tweener tweener;
	private Vector3 baseScale;

    public bool forceBaseScale;
    public Vector3 forcedScale;

    public Vector3 BaseScale
    {
        get
        {
            return baseScale;
        }

        set
        {
            baseScale = value;
        }
    }
    
    public bool useSounds = true;

	/// <summary>
	/// Priority is text, then sprite, then transform. The result is null only when none of the
	/// three is assigned.
	/// </summary>
	public object Target
	{
		get
		{
			if (targetText != null)
			{
				return targetText;
			}

			if (targetSprite != null)
			{
				return targetSprite;
			}

			if (targetXForm != null)
			{
				return targetXForm;
			}

			return null;
		}
	}

	private void Start()
	{
		if (uiItem == null)
		{
			uiItem = GetComponent<tk2dUIItem>();
		}

		// Components are looked up on this object only when nothing was assigned. The transform
		// lookup always succeeds, but a text mesh or sprite found here still outranks it.
		if (Target == null)
		{
			if (targetXForm == null)
			{
				targetXForm = GetComponent<Transform>();
			}

			if (targetText == null)
			{
				targetText = GetComponent<tk2dTextMesh>();
			}

			if (targetSprite == null)
			{
				targetSprite = GetComponent<tk2dBaseSprite>();
			}
		}

        var target = Target;
		if (target == targetXForm)
		{
			baseScale = targetXForm.localScale;
		}
		else if (target == targetText)
		{
			baseScale = targetText.scale;
		}
		else if (target == targetSprite)
		{
			baseScale = targetSprite.scale;
		}

		//forcebasescale
		if (forceBaseScale) {
			baseScale = forcedScale;
		}

		tweener = new Tweener(target);
		tweener.updateType = GoUpdateType.TimeScaleIndependentUpdate;

		uiItem.OnDown += OnPress;
		uiItem.OnUp += OnUp;

		uiItem.isHoverEnabled = true;
		uiItem.OnHoverOver += OnHoverOver;
		uiItem.OnHoverOut += OnHoverOut;
	}

	private void TweenScale(Vector3 scaleTarg, SuperSimpleTweenSettings settings)
	{
		if (tweener.target is Transform)
		{
			tweener.TweenScale(scaleTarg, settings);
		}
		else
		{
			tweener.TweenSpriteScale(scaleTarg, settings);
		}
	}

	public void OnPress()
	{
		// Press and release do nothing while the item is disabled, but the hover handlers have no
		// such check.
		if (!uiItem.enabled)
		{
			return;
		}

        if (useSounds)
        {
            AudioLibrary.sfx(AudioLibrary.instance.menuSelect, -1f);
        }

        // Factors multiply per axis: pressScale (0.9, 0.9, 1) on a baseScale of (2, 2, 1) tweens
        // to (1.8, 1.8, 1).
        TweenScale(Vector3.Scale(settings.pressScale, baseScale), settings.pressTween);
	}

	public void OnUp()
	{
		if (!uiItem.enabled)
		{
			return;
		}

        if (useSounds)
        {
            AudioLibrary.sfx(AudioLibrary.instance.menuDeselect, -1f );
        }

        // Release returns to baseScale itself, not to the hover size.
        TweenScale(Vector3.Scale(new Vector3(1, 1, 1), baseScale), settings.releaseTween);
	}

	public void OnHoverOver()
	{
        if (useSounds)
        {
            AudioLibrary.sfx(AudioLibrary.instance.menuHoverOver, -1f);
        }

        TweenScale(Vector3.Scale(settings.hoverScale, baseScale), settings.hoverOverTween);
	}

	public void OnHoverOut()
	{
        if (useSounds)
        {
            AudioLibrary.sfx(AudioLibrary.instance.menuHoverOut, -1f);
        }

        TweenScale(Vector3.Scale(new Vector3(1, 1, 1), baseScale), settings.hoverOutTween);
	}
}
