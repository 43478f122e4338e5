/*
 * Makes a rope catch critters that touch it, hold them while it moves, and grow or shrink toward
 * the ground below its anchor; critters pulled up to the anchor get chomped. Each Update finds new
 * captures with a cheap bounding-circle test and then a closest-point test. It then drops critters
 * whose rope lost its anchor, updates sounds, and sets a growth rate from a downward raycast.
 * Finally it applies that rate segment by segment. capturedCritters is the shared record: captures
 * add to it; freeing, cutting and chomping remove from it. dudeCaptureLog blocks a critter from
 * being caught again right after it is freed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class StickyRope : MonoBehaviour {
	public Rope rope;
	public LayerMask layerMask;
	public TatSoundObject critterStickSound;
	Transform xform;
	public TatSoundObject reelInSound;
	public TatSoundObject descendSound;
	
	public float maxLength = 10f;
	public float groundOffset = 2f;
	public float retractSpeed = .5f;
	public bool autoResize = true;
	public bool retractOnCapture = true;
	/// <summary>
	/// Records the Time.time at which each critter was last freed, so CanCaptureCritter can enforce
	/// recaptureDelay; entries are overwritten on each later free.
	/// </summary>
	Dictionary<WalkyDude, float> dudeCaptureLog = new Dictionary<WalkyDude, float>();
	
	[Tooltip("how fast it needs to be going to make a sound.")]
	public float soundThreshold = .1f;
	
	/// <summary>
	/// Critters currently stuck to this rope; entries leave through DetachCritter, anchor loss,
	/// OnRopeCut handing them to the new rope, or a chomp.
	/// </summary>
	public FastList<CapturedCritter> capturedCritters = new FastList<CapturedCritter>(4);

	[System.NonSerialized]
	public Vector2 boundsCenter;
	[System.NonSerialized]
	public float boundsRadius;
	[Tooltip("Critters won't re-stick to this rope for this many seconds, after being cut free. used to prevent re-sticking right away.")]
	public float recaptureDelay = .3f;

	/// <summary>
	/// Signed growth rate: positive lengthens the rope, negative shortens it; CheckRopeLength keeps
	/// it within -1..1 before Update's overrides apply.
	/// </summary>
	public float growthScaler;
	public float growthSpeed = 1;
	public float shrinkSpeed = 1;
	/// <summary>
	/// Segment whose maxDist is being changed; null means GrowLogic picks segments[1] again.
	/// </summary>
	Rope.RopeSegment currentSegment;

	/// <summary>
	/// Single-slot buffer shared by every instance, so only the first raycast hit is ever read.
	/// </summary>
	static RaycastHit2D[] raycastResults = new RaycastHit2D[1];
	
	TatInstance reelinSoundInstance;
	TatInstance descendSoundInstance;
	
	[System.NonSerialized]
	public List<WalkyDude> dudeDeathList = new List<WalkyDude>();

	void Awake() {
		xform = transform;
		rope.stickyRope = this;
	}

	void Update() {
		// A rope that can no longer be cut loses this component, and the return stops the rest of
		// this frame's work.
		if (!rope.cuttable) {
			Destroy(this);
			return;
		}
		CheckCritterCollisions();
		UpdateCapturedCritters();
		// Sounds run before the growth rate is recomputed, so they follow the value left over from
		// the previous frame.
		UpdateSounds();
		
		if (autoResize) {
			CheckRopeLength();
		}
		
		
		// The order matters: retraction overrides the length-based rate, and a pending chomp
		// overrides both.
		if (capturedCritters.Count > 0 && retractOnCapture) {
			growthScaler = -retractSpeed;
		}
		
		if (dudeDeathList.Count > 0) {
			growthScaler = 0;
		}
		
		GrowLogic();
	}

	void UpdateSounds() {

		// Each loop sound starts once when the rate crosses its threshold, and the instance is
		// kept so it isn't retriggered every frame; with soundThreshold .1, a rate of -0.5 plays
		// reel-in, and anything from -0.1 to 0.1 stops both.
		if (growthScaler < -soundThreshold) {
			if (reelinSoundInstance == null) reelinSoundInstance = this.SFXTrigger(reelInSound);
		}
		else {
			if (reelinSoundInstance != null) reelinSoundInstance.Stop();
			reelinSoundInstance = null;
		}

		if (growthScaler > soundThreshold) {
			if (descendSoundInstance == null) descendSoundInstance = this.SFXTrigger(descendSound);
		}
		else {
			if (descendSoundInstance != null) descendSoundInstance.Stop();
			descendSoundInstance = null;
		}
	}

	void FixedUpdate() {
		if (!rope.cuttable) {
			Destroy(this);
			return;
		}
		// Anchor loss is also checked on the physics step, so critters are released from a
		// cut-free rope without waiting for Update.
		UpdateCapturedCritters();
		
	}
	
	/// <summary>
	/// Critters whose segment now belongs to the new rope move to that rope's StickyRope, and their
	/// stuck state is repointed; i-- keeps the loop from skipping the entry that shifts into the
	/// removed slot.
	/// </summary>
	public void OnRopeCut(Rope parentRope, Rope newRope) {
		StickyRope newSticky = newRope.GetComponent<StickyRope>();
		for (int i = 0; i < capturedCritters.length; i++) {
			CapturedCritter cat = capturedCritters[i];
			if (cat.segment.rope == newRope) {
				newSticky.capturedCritters.Add(cat);
				cat.dude.RopeStuckState.rope = newSticky;
				capturedCritters.RemoveAt(i);
				i--;
			}
		}
	}
	
	void CheckCritterCollisions() {
		
		GenerateBoundingCircle();
		List<WalkyDude> allCritters = ObjectRegistry.allCritters;
		for (int i = 0; i < allCritters.Count; i++) {
			WalkyDude dude = allCritters[i];
			
			if (!CanCaptureCritter(dude)) {
				continue;
			}
			
			Vector3 dudePos = dude.xform.position;
			
			float bigSqrMag = (boundsCenter-(Vector2)dudePos).sqrMagnitude;
		
			
			// Broad phase using squared distances, which avoids a square root; with boundsRadius 3
			// and dude.radius 0.5, only critters within 3.5 units of boundsCenter get the
			// closest-point test.
			if (bigSqrMag < Mathf.Pow(dude.radius + boundsRadius, 2)) {
				int hitIndex = -1;
				Vector3 hit = rope.GetClosestPoint(dudePos, out hitIndex);
				if (Vector2.Distance(hit, dudePos) < dude.radius) {
					CaptureCritter(dude, hit, hitIndex);
				}
			}
		}
		
		
	}
	
	/// <summary>
	/// Takes the axis-aligned box around all segment positions and uses half its diagonal as the
	/// radius, so the circle encloses the box; x 0..4 and y -3..0 give center (2,-1.5) and radius
	/// 2.5. Segment 0 seeds the box, so the rope needs at least one segment.
	/// </summary>
	void GenerateBoundingCircle() {
		
		float minX = 0;
		float minY = 0;
		float maxX = 0;
		float maxY = 0;


		minX = maxX = rope.segments[0].position.x;
		minY = maxY = rope.segments[0].position.y;
		
		int numSegments = rope.numSegments;
		for (int i = 1; i < numSegments; i++) {
			Vector2 point = rope.segments[i].position;
			float x2 = point.x;
			float y2 = point.y;
			
			if (x2 < minX) minX = x2;
			else if (x2 > maxX) maxX = x2;
			
			if (y2 < minY) minY = y2;
			else if (y2 > maxY) maxY = y2;
			
		}
		
		boundsCenter = new Vector2((minX + maxX) * .5f, (minY + maxY) * .5f);
		boundsRadius = new Vector2(maxX - minX, maxY - minY).magnitude * .5f;
		
	}

	
	/// <summary>
	/// Switches the critter into its rope-stuck state on the hit segment and adds three times its
	/// body velocity to that segment, so the rope swings from the impact.
	/// </summary>
	void CaptureCritter(WalkyDude dude, Vector3 closestPoint, int segmentIndex) {
		Rope.RopeSegment targetSeg = rope.segments[segmentIndex];
		//save the dude's body velocity, and transfer it over the ropes.
		//might get clobbered next frame by rope input control, but 
		//if they've just cut loose, then they should still be in the air this frame
		//and the rope is supposed to be flapping wildly, so it'll feel ok.
		Vector2 bodyVelo = dude.body.velocity;
		
		
		
		CritterRopeStuckState stuckState = dude.RopeStuckState;
		stuckState.rope = this;
		stuckState.ropeSegment = targetSeg;
		dude.SetState(stuckState);
		

		CapturedCritter cat = new CapturedCritter();
		cat.dude = dude;
		cat.segment = targetSeg;
		cat.segmentRatio = .5f;
		targetSeg.velocity += bodyVelo*3;
		capturedCritters.Add(cat);

		dude.SFXTrigger(critterStickSound);
	}

	/// <summary>
	/// Frees the critter (stamping its capture log) and removes every entry for it.
	/// </summary>
	public void DetachCritter(WalkyDude dude) {
		FreeCritter(dude);
		for (int i = 0; i < capturedCritters.Count; i++) {
			CapturedCritter cat = capturedCritters[i];
			if (cat.dude == dude) {
				capturedCritters.RemoveAt(i);
				i--;
			}
		}
	}

	void UpdateCapturedCritters() {
		
		for (int i = 0; i < capturedCritters.Count; i++) {
			CapturedCritter cat = capturedCritters[i];
			//uncapture critters whose rope was fully cut
			//(like it got cut at the base or something)
			if (!cat.segment.rope.HasAnchor) {
				FreeCritter(cat.dude);
				capturedCritters.RemoveAt(i);
				i--;
			}
		}
		
		
	}
	
	void FreeCritter(WalkyDude dude) {
		dude.SetState(dude.walkState);
		dudeCaptureLog[dude] = Time.time;
	}

	bool CanCaptureCritter(WalkyDude dude) {
		if (dude.currentState is CritterRopeStuckState) {
			return false;
		}
		// With recaptureDelay .3, a critter freed at 10.0 cannot be caught again until Time.time
		// reaches 10.3.
		if (dudeCaptureLog.ContainsKey(dude) && Time.time - dudeCaptureLog[dude] < recaptureDelay) {
			return false;
		}
		return true;
	}

	void OnDestroy() {
		foreach (CapturedCritter c in capturedCritters) {
			// Only critters that still have a body are returned to walking.
			if (c.dude.body != null) { //un-capture any critters
				FreeCritter(c.dude);
			}
		}
	}

	/// <summary>
	/// Target length is the anchor-to-ground distance minus groundOffset, or maxLength minus
	/// groundOffset when nothing is hit. Half the difference from the current anchor-to-end
	/// distance, clamped to ±1, with a ±0.5 dead zone, gives the rate: a target of 6 against 4
	/// gives 1 (full growth), while 5.5 against 6 gives -0.25, which becomes 0.
	/// </summary>
	void CheckRopeLength() {
		Vector2 anchorPos = rope.anchor.position;
		
		float targetLength;
		if (Physics2D.RaycastNonAlloc(anchorPos, Vector2.down, raycastResults, maxLength, layerMask.value) > 0) {
			RaycastHit2D hit = raycastResults[0];
			DebugUtil.DebugDrawCircle(hit.point, .5f, Color.yellow, .1f, false);
			targetLength = Vector2.Distance(hit.point, anchorPos);
			targetLength -= groundOffset;
		}
		else {
			targetLength = maxLength - groundOffset;
		}

		float rightLength = Vector2.Distance(rope.anchor.position, rope.EndPoint);
		growthScaler = targetLength - rightLength;
		growthScaler *= .5f;
		growthScaler = Mathf.Clamp(growthScaler, -1, 1);
		if (growthScaler < 0.5f && growthScaler > -0.5f) {
			growthScaler = 0;
		}


	}

	/// <summary>
	/// Growing stretches currentSegment until it reaches settings.maxDist, then appends a new
	/// segment starting at 0. Shrinking reduces maxDist to 0, removes a segment, checks it for
	/// chomps, and clears currentSegment so the next frame starts again from segments[1].
	/// </summary>
	void GrowLogic() {
		
		if (currentSegment == null) {
			currentSegment = rope.segments[1];
		}

		if (growthScaler > 0) {
			currentSegment.maxDist += growthSpeed * Time.deltaTime * growthScaler;
			if (currentSegment.maxDist > rope.settings.maxDist) {
				currentSegment.maxDist = rope.settings.maxDist;
				currentSegment = rope.AddNewSegment(false);
				currentSegment.maxDist = 0;
			}
		}
		else if (growthScaler < 0) {
			float deltaScaler = shrinkSpeed * Time.deltaTime * -growthScaler;
			currentSegment.maxDist -= deltaScaler;
			if (currentSegment.maxDist <= 0) {
				currentSegment.maxDist = 0;
				Rope.RopeSegment removedSeg = rope.RemoveSegment(false);
				CheckRemovedSegment(removedSeg);
				currentSegment = null;
			}
		}
	}
	
	/// <summary>
	/// A null result makes every captured critter a candidate; otherwise only critters on the
	/// removed segment are. Either way, a critter is chomped only within 1.5 of its radii of the
	/// anchor, for example 0.6 units for radius 0.4.
	/// </summary>
	void CheckRemovedSegment(Rope.RopeSegment segment) {
		
		bool segRemovedAlready = false;
		if (segment == null) {
			//a segment was removed that already existed
			segRemovedAlready = true;
		}
		

		for (int i = 0; i < capturedCritters.Count; i++) {
			CapturedCritter cat = capturedCritters[i];
			if (cat.segment == segment || segRemovedAlready) {
				if (Vector2.Distance(rope.anchor.position, cat.dude.xform.position) > cat.dude.radius*1.5f) {
					continue;
				}
				StartChomp(cat.dude);
				capturedCritters.RemoveAt(i);
				i--;
			}
		}
		
		
	}
	
	/// <summary>
	/// Only the first critter in a batch starts the coroutine; later ones join the same list before
	/// it finishes.
	/// </summary>
	void StartChomp(WalkyDude dude) {
		dudeDeathList.Add(dude);
		if (dudeDeathList.Count == 1) {
			StartCoroutine(ChompDudesSequence());
		}
	}
	
	/// <summary>
	/// Waits for the dangler's chomp animation if one exists, then kills every queued critter and
	/// clears the list, which lets growth resume.
	/// </summary>
	IEnumerator ChompDudesSequence() {
		DanglerAnimation danglerAnim = GetComponent<DanglerAnimation>();
		if (danglerAnim != null) {
			yield return StartCoroutine(danglerAnim.Chomp());
		}
		
		foreach (WalkyDude dude in dudeDeathList) {
			dude.Die(WalkyDude.DeathType.Enemy, 1);
		}
		
		dudeDeathList.Clear();
	}

	public class CapturedCritter {
		public WalkyDude dude;
		public Rope.RopeSegment segment;
		public float segmentRatio;
	}
	
}
