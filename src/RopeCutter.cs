using System.Collections.Generic;
using UnityEngine;

public class RopeCutter : MonoBehaviour
{
	/// <summary>
	/// Cuts ropes with the cut line at each rope's z depth. Each pair of neighbouring segments that
	/// ends up on opposite sides of the line is both a reaction point and a cut point.
	/// </summary>
	public static void CutRopes(SplitData splitData, List<Rope> ropes)
	{
		for (int r=0; r<ropes.Count; r++)
		{
			Rope rope = ropes[r];

			if (rope.cuttable || rope.reactToCut)
			{
				LineSegment seg = splitData.GetLineAtZ(rope.xform.position.z);

				float dx = seg.end.x - seg.start.x;
				float dy = seg.end.y - seg.start.y;
				float segmentAX = seg.start.x;
				float segmentAY = seg.start.y;

				if (rope.cuttableAnchor && rope.anchor != null)
				{
					var segDist = seg.DistanceToPoint(rope.anchor.position);
					if (segDist < rope.anchorRadius)
					{
						// An anchor inside the cut radius cuts the rope just after segment 0, 5%
						// of the way toward segment 1.
						HandleRopeCut(rope, 0, Vector2.Lerp(rope.segments[0].position, rope.segments[1].position, .05f));
					}
				}

				bool lastSegWasNegativeOrZero = false; //We use this to detect whether this is the first check or not.
				for (int cur=0; cur<rope.segments.Count; cur++)
				{
					Rope.RopeSegment ropeSeg = rope.segments[cur];
										
					//This equation tells us on which side of the cut the segment lies.
					//Negative and zero is one side, greater than zero is the other.
					//we also use zero as the else case because it doesn't affect the algorithm to assume that any point
					//that is right on the line of the cut is on the negative or zero side.
					bool thisSegIsNegativeOrZero;
					// Sign of the 2D cross product of the line direction and the vector to the
					// point. Zero counts as the non-positive side.
					if((dx * (ropeSeg.position.y - segmentAY) - dy * (ropeSeg.position.x - segmentAX)) > 0)
					{
						thisSegIsNegativeOrZero = false;
					}else{
						thisSegIsNegativeOrZero = true;
					}
					
					// cur > 0 means the first segment only sets the starting side. It is never
					// compared with a previous one.
					if(cur > 0 && thisSegIsNegativeOrZero != lastSegWasNegativeOrZero) // If this point is on the different side of the cut than the last one
					{
						
						Vector2 lastSegPos = rope.segments[cur-1].position;
						Vector2 thisSegPos = ropeSeg.position;
						Vector3 outIntersection = Vector3.zero;
						if (Util.IntersectLineSegments(lastSegPos, thisSegPos, seg.start, seg.end, ref outIntersection))
						{
							DebugUtil.DebugDrawCircle(outIntersection, 0.1f, Color.magenta, 5);
							
							if (rope.reactToCut)
								HandleRopeReaction(rope, cur-1, outIntersection);
							
							if (rope.cuttable)
								HandleRopeCut(rope, cur-1, outIntersection);
						}
					}
					
					lastSegWasNegativeOrZero = thisSegIsNegativeOrZero;
				}
			}
		}
	}

	

	private static void HandleRopeReaction(Rope rope, int intersectionIndex, Vector2 intersection)
	{
		Vector3 worldPt = intersection;
		DebugUtil.DebugDrawCircle(worldPt, 1, Color.red, 10);

		// affect forces

		Rope.RopeSegment seg = rope.segments[intersectionIndex];
		seg.velocity += new Vector2(rope.settings.reactionJiggleForce.GetValue() * (Random.value < 0.5f ? -1 : 1), rope.settings.reactionJiggleForce.GetValue() * (Random.value < 0.5f ? -1 : 1));


		RopeReactionEffects(rope.settings, worldPt);
	}

	public static void RopeReactionEffects(RopeSettings settings, Vector3 worldPt)
	{
		if (settings.reactionEffectPrefab != null)
		{
			GameObject obj = Instantiate(settings.reactionEffectPrefab, worldPt, Quaternion.identity);
			obj.transform.position = worldPt;
		}

		if (settings.reactionAudio != null)
		{
			AudioLibrary.sfxPoint(settings.reactionAudio, worldPt, -1);
		}
	}

	/// <summary>
	/// Splits the rope between segments index and index+1. The original rope keeps the segments up
	/// to the cut and ends in a shortened segment. A new copied rope gets the rest plus a new
	/// leading segment. The pieces sit 0.01 on either side of the cut point so they do not overlap.
	/// </summary>
	private static void HandleRopeCut(Rope rope, int intersectionIndex, Vector2 intersection)
	{
		Rope.RopeSegment ropeA = rope.segments[intersectionIndex];
		Rope.RopeSegment ropeB = rope.segments[intersectionIndex + 1];

		// lerped distance for joint info
		float dist = (intersection - ropeA.position).magnitude;
		float segmentLength = (ropeA.position - ropeB.position).magnitude;
		// Fraction of the cut segment's length at which the cut falls. If the two segments sit at
		// the same position, this divides by zero.
		float segmentTValue = dist / segmentLength;

		// N segments are N points along the rope, with N-1 intervals between them, so both terms
		// divide by N-1
		float tValue = ((float) intersectionIndex / (float) (rope.numSegments-1)) + (segmentTValue * (1f / (rope.numSegments-1)));
		
		
		//We use this later to set the initial velocity of the new segment.
		Vector2 ptsAngle = ropeB.position - ropeA.position;
		ptsAngle = ptsAngle.normalized;


		List<Rope.RopeSegment> efterSegments = new List<Rope.RopeSegment>();

		// update mass to weigh pieces appropriately
		float addedMass = 0;
		// Moves every segment after the cut into the new rope's list. addedMass is only ever
		// clamped and is not read again.
		while (rope.numSegments > intersectionIndex+1)
		{
			Rope.RopeSegment seg = rope.segments[intersectionIndex+1];

			addedMass += seg.mass;

			efterSegments.Add(seg);
			rope.segments.RemoveAt(intersectionIndex + 1);
			rope.numSegments--;
		}
		addedMass -= ropeA.mass;

		// slightly off due to tValue not perfectly related to masses
		if (addedMass < 0) //Make sure we don't get negative mass
		{
			addedMass = 0;
		}

		//Turn the last segment into a segment on the end so we don't need to create a new one in the middle of the splits.
		rope.segments[rope.segments.Count - 1].springLength *= segmentTValue;


		// observed - this *becomes* the dead segment
		// new segment creation - the dead segment
		Rope.RopeSegment newSeg = new Rope.RopeSegment(intersection - ptsAngle * 0.01f, rope.SpringLength * segmentTValue, ropeA.velocity, ropeA.force, ropeA.mass, rope, ropeA.maxDist);

		Rope.RopeSegment prevSeg = rope.segments[rope.segments.Count - 1];
		newSeg.prevSegment = prevSeg;
		prevSeg.nextSegment = newSeg;

		newSeg.z = prevSeg.z;

		rope.segments.Add(newSeg);
		rope.numSegments++;


		//Create a second segment that is our dead segment
		newSeg = new Rope.RopeSegment(intersection + ptsAngle * 0.01f, rope.SpringLength * (1 - segmentTValue), ropeB.velocity, ropeB.force, ropeB.mass, null, ropeB.maxDist);

		// segment ropeA is now on the opposite edge of the cut from B
		prevSeg = efterSegments[0];
		newSeg.nextSegment = prevSeg;
		prevSeg.prevSegment = newSeg;

		// observed - this is a new neighbor in the FJOINT rectified loop
		efterSegments.Insert(0, newSeg);

		newSeg.z = prevSeg.z;


		// we need the first rope to be part of hte final pieces

		// new rope copy code !
		GameObject newObj = Instantiate(rope.gameObject, intersection, Quaternion.identity);
		Rope newRope = newObj.GetComponent<Rope>();
		for (int i=0; i<efterSegments.Count; i++)
		{
			var tinySeg = efterSegments[i];
			// Segments moved to the new rope start at rest and point to it as their owner.
			tinySeg.rope = newRope;
			tinySeg.force = Vector2.zero;
			tinySeg.velocity = Vector2.zero;
		}
		
		newRope.needsWarmup = false;
		
		//Set up the new rope as a copy of the old rope
		newRope.RuntimeInit(efterSegments);
		newRope.SetAnchor(null);
		newRope.SetOppositeAnchor(rope.oppositeAnchor);
		newRope.isCutSegment = true;
		// Each half can only be cut again while it still has an anchor.
		newRope.cuttable = newRope.HasAnchor;

		// mark it cuttable and start it moving, as it is about to just fall from the splitter
		rope.SetOppositeAnchor(null);
		rope.cuttable = rope.HasAnchor;
		


		rope.ropeRenderer.OnCut(newRope.ropeRenderer, tValue);
		

		// alert any sticky rope objects that this rope has been cut !!
		StickyRope stickyRope = rope.GetComponent<StickyRope>();
		if (stickyRope != null)
		{
			stickyRope.OnRopeCut(rope, newRope);
		}

		// Runs on both halves because either one may be left with no anchors.
		DestroyIfUnattached(rope);
		DestroyIfUnattached(newRope);
	}

	private static void DestroyIfUnattached(Rope rope)
	{
		// this line I think was ever important? feels wrong.
		// for some reason rope becomes null later on like a unity null check?
		// leaks don't appear to exist but maybe we are confused about rope/newRope somewhere
		StickyRope stickyRope = rope.GetComponent<StickyRope>();
		if (stickyRope != null)
		{
			stickyRope.rope = rope;
		}

		// split off bit, destroy when reaching minimum segments
		if (rope.numSegments <= 3 && rope.detachWhenAlmostGone)
		{
			rope.SetAnchor(null);			
			rope.SetOppositeAnchor(null);
			rope.cuttable = false;
			rope.isCutSegment = true;
		}


		// regular destruction for snake thing, which has no attachments at any time ever
		if (rope.anchor == null && rope.oppositeAnchor == null)
		{
			rope.StartDestroying(rope.settings.destroyFadeTime);
		}
	}
}
