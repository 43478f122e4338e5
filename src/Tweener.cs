using UnityEngine;

// Scale tweens on one target (a Transform, or a tk2d sprite/text with its own scale); each new
// tween replaces the previous one.
public class Tweener {
	public object target;
	public GoUpdateType updateType = GoUpdateType.Update;

	GoTween tween;

	public Tweener (object target) {
		this.target = target;
	}

	public void TweenScale (Vector3 scale, SuperSimpleTweenSettings s) {
		Run(s, s.Config.scale(scale));
	}

	public void TweenSpriteScale (Vector3 scale, SuperSimpleTweenSettings s) {
		Run(s, s.Config.vector3Prop("scale", scale));
	}

	void Run (SuperSimpleTweenSettings s, GoTweenConfig config) {
		if (tween != null) tween.destroy();
		tween = Go.to(target, s.duration, config.setUpdateType(updateType));
	}
}
