/*
 * Plays a one-shot explosion sprite. Init places it, sets the color, the start scale and a random
 * start alpha. It then uses the Go tween library to tween scale and alpha to random end values
 * over duration. When the tween completes, the object goes back to GameController's explosion
 * pool, so Init is also how a pooled instance is reused.
 */
using UnityEngine;
using System;

public class Explosion : MonoBehaviour {

	public tk2dSprite explosionSprite;

	public Vector3 startScale = Vector3.zero;
	public Vector3 endMinScale = Vector3.one;
	public Vector3 endMaxScale = Vector3.one;

	public float startMinAlpha = 1f;
	public float startMaxAlpha = 1f;
	public float endMinAlpha = 0f;
	public float endMaxAlpha = 0f;

	public float duration = 1f;

	public void Init(Vector3 worldPos, Color color)
	{
		// The z value is forced to -1 whatever position is passed in.
		worldPos.z = -1f;
		transform.position = worldPos;
		explosionSprite.color = color;
		explosionSprite.scale = startScale;
		explosionSprite.Alpha = UnityEngine.Random.Range(startMinAlpha, startMaxAlpha);

		Vector3 endScale = new Vector3(
			UnityEngine.Random.Range(endMinScale.x, endMaxScale.x),
			UnityEngine.Random.Range(endMinScale.y, endMaxScale.y),
			UnityEngine.Random.Range(endMinScale.z, endMaxScale.z)
		);

		// The tweened property names must match the sprite's scale and Alpha members.
		Go.to(explosionSprite, duration, new GoTweenConfig()
			.vector3Prop("scale", endScale)
			.floatProp("Alpha", UnityEngine.Random.Range(endMinAlpha, endMaxAlpha))
			.onComplete(OnComplete)
		);
	}

	void OnComplete(AbstractGoTween tween)
	{
		GameController.instance.explosionPool.PutObject(this);
	}
}
