/*
 * Walks a small figure back and forth along local x within plus or minus xConstraint. A countdown
 * drives it: when it runs out DoARandomThing either stops a walk in progress or picks a flip, a
 * walk anim in place, or a walk. MoveToSlot walks it at 1.5 times speed to slotPosition, and
 * GetPumped plays the walk anim at a random speed for 20 s. With useScaleCurve the y scale follows
 * the distance from center.
 */
using UnityEngine;
using Spine.Unity;

public class ShippyDude : MonoBehaviour 
{
	public SkeletonAnimation spineAnim;
	public float xConstraint = 0.8f;
	public float speed = 1f;
	public bool useScaleCurve;
	public AnimationCurve scaleCurve;
	
	private float xPos;
	private Transform xform;
	
	private float countdown = 2f;
	public float slotPosition;
	public bool walking;
	public bool movingToSlot;
	public RandomSettings flipWait;
	public RandomSettings walkWait;
	public RandomSettings getPumpedSpeed;
	
	void OnEnable()
	{
		xform = transform;
		// Position lives in xPos; moves change xPos and write it back to the transform.
		xPos = xform.localPosition.x;
	}
	
	public void Update()
	{
		countdown -= Time.deltaTime;
		
		if(movingToSlot)
			DoMoveToSlot();
			
		if(walking)
			Walk();
			
		if(useScaleCurve)
		{
			// xPos -0.4 with xConstraint 0.8 evaluates the curve at 0.5.
			float yScale = scaleCurve.Evaluate(Mathf.Abs(xPos) / xConstraint);
			xform.localScale = new Vector3(1f, yScale, 1f);
		}
			
		if(countdown <= 0f)
		{
			DoARandomThing();
		}
	}
	
	public void MoveToSlot()
	{
		movingToSlot = true;
		walking = false;
		SetAnim(true);
	}
	
	private void DoMoveToSlot()
	{
		if(spineAnim.AnimationName != "walk")
			SetAnim(true);
			
		float posDiff = slotPosition - xPos;
		// A positive difference means the slot is to the right, so the figure faces right and
		// speed is made positive.
		bool right2Left = posDiff > 0f;
		if(right2Left)
		{
			spineAnim.skeleton.FlipX = false;
			if(speed < 0f)
				speed *= -1f;
		}
		else
		{
			spineAnim.skeleton.FlipX = true;
			if(speed > 0f)
				speed *= -1f;
		}
		
		// Snaps once within two base steps: speed 1 and a 0.02 s frame snap inside 0.04, while
		// each step here moves 0.03.
		if(Mathf.Abs(posDiff) < Mathf.Abs(speed * Time.deltaTime * 2f))
		{
			xPos = slotPosition;
			xform.SetLocalX(xPos);
			movingToSlot = false;
			SetAnim(false);
			countdown = 5f;
		}
		else
		{
			// Holding the countdown at 5 keeps DoARandomThing from cutting the move short; after
			// arrival it idles 5 s.
			countdown = 5f;
			Walk(1.5f);
		}
	}
	
	private void SetAnim(bool walking)
	{
        spineAnim.AnimationName = walking? "walk" : "idle";
	}
	
	private void DoARandomThing()
	{
		SetAnim(false);
		// Ends a GetPumped burst: the anims play at normal speed again.
		spineAnim.timeScale = 1f;
		// Only stops the walk; the countdown stays at or below zero, so the next frame picks a new
		// action.
		if(this.walking || this.movingToSlot)
		{
			walking = false;
			movingToSlot = false;
			return;
		}
		
		// Each roll is separate: 0.5 flip, 0.1 walk anim in place, 0.4 real walk.
		if(Random.value < 0.5f)
		{
			// wolk other way
			spineAnim.skeleton.FlipX = !spineAnim.skeleton.FlipX;
			countdown = flipWait.GetValue();
		}
		else if(Random.value < 0.2f)
		{
			// check the distance
			SetAnim(true);
			// walking stays false, so the figure plays the walk anim without moving.
			countdown = flipWait.GetValue() * 0.3f;
		}
		else
		{
			// start wolkin!
			SetAnim(true);
			spineAnim.skeleton.FlipX = speed < 0f;
			walking = true;
			countdown = walkWait.GetValue();
		}
	}
	
	private void Walk(float speedScaler = 1f)
	{
		xPos += speed * Time.deltaTime * speedScaler;
		// At either limit it clamps, reverses speed for the next walk and stops.
		if(xPos > xConstraint)
		{
			// flip and stop walking
			xPos = xConstraint;
			speed *= -1;
			
			walking = false;
			SetAnim(false);
		}
		else if(xPos < -xConstraint)
		{
			// flip and stop walking
			xPos = -xConstraint;
			speed *= -1;
			
			walking = false;
			SetAnim(false);
		}
		
		xform.SetLocalX(xPos);
	}
	
	public void GetPumped()
	{
		SetAnim(true);
		// walking is off, so the figure plays a fast walk in place until the 20 s countdown ends.
		spineAnim.timeScale = getPumpedSpeed.GetValue();
		walking = false;
		countdown = 20f;
	}
}
