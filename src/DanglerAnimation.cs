/*
 * Drives a Spine skeleton's animation for a rope creature: each frame it shows the reel loop while
 * the sticky rope's growth scaler is negative and idle otherwise, unless Chomp is running. Chomp
 * plays the chomp animation once, then freezes and squashes every walker in the rope's death list
 * and triggers a sound.
 */
using System.Collections;
using UnityEngine;
using Spine.Unity;

public class DanglerAnimation : MonoBehaviour
{
	public StickyRope stickyRope;
	public Rope rope;
	public SkeletonAnimation spineAnim;
	public TatSoundObject critterChompSound;

	bool chomping;

	void Start()
	{
		spineAnim.PlayAnimation("idle");
	}

	void Update()
	{
		if(!chomping)
		{
			if(stickyRope.growthScaler < 0f)
				spineAnim.AnimationName = "reel";
			else
				spineAnim.AnimationName = "idle";
		}
	}

	public IEnumerator Chomp()
	{
		// Set before playing so Update stops replacing the chomp with reel or idle until it is
		// cleared 0.5 seconds later (0.2 plus 0.3).
		chomping = true;
		spineAnim.PlayAnimation("chomp", false);
		foreach(WalkyDude dude in stickyRope.dudeDeathList)
		{
			dude.enabled = false;
			dude.worldObject.enabled = false;
			Transform dudeXform = dude.xform;
			dudeXform.TweenLocalRotation(Quaternion.identity, 0.3f, GoEaseType.BackEaseOut);
			dudeXform.TweenLocalScaleVec(new Vector3(0.7f, 1f, 1f), 0.4f);
		}
		yield return new WaitForSeconds(0.2f);
		this.SFXTrigger(critterChompSound);
		foreach(WalkyDude dude in stickyRope.dudeDeathList)
		{
			Transform dudeXform = dude.xform;
			dudeXform.TweenLocalScaleVec(new Vector3(0.7f, 1f, 1f), 0.2f, GoEaseType.SineEaseIn);
		}
		yield return new WaitForSeconds(0.3f);

		chomping = false;
	}
}
