/*
 * One segment indicator of the undo button. Show scales it from half to full size and tweens its
 * background scale to zero; Hide returns it to half size and restores the background scale. Tween
 * settings come from the owning UndoButton: index 0 uses the first-segment show tween and delays
 * its background by the same delay. Any running scale tween is destroyed before a new one starts.
 */
using UnityEngine;

public class UndoButtonSegment : MonoBehaviour {
	public UndoButton undoButton;

	public Transform xform;

	public tk2dSprite sprite;

	public tk2dSprite bgSprite;

	public Shaker shaker;

	public int index;

	Vector3 origBGscale;
	AbstractGoTween tween;

	// Use this for initialization
	void Start () {
		xform = transform;
		// Starts at half size, the same size Hide returns to.
		xform.localScale = new Vector3(0.5f, 0.5f, 0.5f);

		// The background scale recorded here is the one Hide tweens back to.
		origBGscale = bgSprite.scale;
	}
	
	public void Show() {
		if (tween != null) {
			tween.destroy();
		}

		TweenSettings scaleTween;
		if (index == 0) {
			scaleTween = undoButton.firstSegmentShowTween;
		} else {
			scaleTween = undoButton.segmentShowTween;
		}
		tween = xform.TweenLocalScale(1f, scaleTween);

		// Killing earlier background tweens stops a pending show and a hide from fighting over the
		// scale.
		Go.killAllTweensWithTarget(bgSprite);
		var bgTween = undoButton.segmentBGShowTween.Config.vector3Prop("scale", Vector3.zero);
		if (index == 0) {
			bgTween.setDelay(undoButton.firstSegmentShowTween.delay);
		}

		Go.to(bgSprite, undoButton.segmentBGShowTween.duration, bgTween);
	}

	public void Hide() {
		if (tween != null) {
			tween.destroy();
		}
		tween = xform.TweenLocalScale(0.5f, undoButton.segmentHideTween);

		Go.killAllTweensWithTarget(bgSprite);
		Go.to(bgSprite, undoButton.segmentBGHideTween.duration, undoButton.segmentBGHideTween.Config.vector3Prop("scale", origBGscale));
	}
}
