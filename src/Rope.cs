/*
 * Simulates a rope as a chain of point masses joined by damped springs, moving in 2D with a
 * separate stored z for drawing. Each step pins the anchored end segments to their transforms,
 * clears all forces, adds spring, wind, gravity and drag forces, then moves the unanchored
 * segments with semi-implicit Euler. Start randomises this rope's tuning modifiers and, when
 * warmup is needed, builds the segments and runs settling steps. Ropes are listed in
 * ObjectRegistry.ropes while enabled, and the rope can grow, shrink, be tapped, report its nearest
 * point and count down to its own destruction.
 */
using System.Collections.Generic;
using UnityEngine;

public class Rope : MonoBehaviour
{

	/// <summary>
	/// One point mass in the chain; prevSegment and nextSegment must be kept matching the order of
	/// the segments list whenever segments are inserted or removed.
	/// </summary>
	public class RopeSegment
	{
		public Rope rope;
		public RopeSegment prevSegment;
		public RopeSegment nextSegment;
		public Vector2 position;
		public float z;
		public bool anchored;
		public Vector2 force;
		public Vector2 velocity;
		public float mass;
		public float maxDist;
		public float springLength;

		public RopeSegment(Vector2 pos, float springLength, Vector2 velocity, Vector2 force, float mass, Rope parentRope, float maxDist)
		{
			position = pos;
			this.springLength = springLength;
			this.velocity = velocity;
			this.force = force;
			this.mass = mass;
			rope = parentRope;
			this.maxDist = maxDist;
		}

		public RopeSegment()
		{

		}

		/// <summary>
		/// Joins the simulated 2D position with z, which Simulate never changes.
		/// </summary>
		public Vector3 Position
		{
			get
			{
				return new Vector3(position.x, position.y, z);
			}
		}

		/// <summary>
		/// Direction of the rope at this segment, as returned by Extensions.VectorToRad: toward the
		/// next segment, or from the previous one for the last segment, and 0 for a lone segment.
		/// </summary>
		public float Angle
		{
			get
			{
				if (nextSegment != null)
				{
					return Extensions.VectorToRad(nextSegment.position - position);
				}
				else if (prevSegment != null)
				{
					return Extensions.VectorToRad(position - prevSegment.position);
				}

				return 0;
			}
		}
	}

	public Transform anchor;
	public Transform oppositeAnchor;
	public int numSegments = 10;
	public bool reactToTap = true;
	public bool cuttable;
	public bool reactToCut;
	public bool dynamicAnchor;
	public RopeSettings settings;
	public bool slideWithWorld;
	public float worldSlideScaler = 1;
	public bool detachWhenAlmostGone = true;
	public bool simulateWhenPaused = true;
	[Tooltip("If enabled, this rope can also be cut by intersecting a circle at the base of the rope, to make it easier to split.")]
	public bool cuttableAnchor = false;
	public bool isCutSegment = false;
	public float anchorRadius = .5f;

	[System.NonSerialized]
	public Transform xform;
	[System.NonSerialized]
	public RopeRenderer ropeRenderer;
	[System.NonSerialized]
	public StickyRope stickyRope;
	
	[System.NonSerialized]
	public List<RopeSegment> segments = new List<RopeSegment>();
	/// <summary>
	/// When true, Start builds the rope and runs settings.warmupIterations steps; when false, the
	/// segments must come from RuntimeInit.
	/// </summary>
	public bool needsWarmup = true;

	/// <summary>
	/// Set by ApplyWind and cleared after one Simulate call, so wind must be applied again before
	/// every step to keep blowing.
	/// </summary>
	Vector2 windForce = Vector2.zero;

	/// <summary>
	/// Rest length for newly built segments: the base setting, plus the random offset chosen in
	/// Start, plus lengthModifier.
	/// </summary>
	public float SpringLength
	{
		get
		{
			return settings.springLength + springLengthModifier + lengthModifier;
		}
	}

	public Vector3 StartPoint
	{
		get
		{
			return segments[0].Position;
		}
	}

	public Vector3 EndPoint
	{
		get
		{
			if (oppositeAnchor != null)
			{
				return oppositeAnchor.position;
			}
			return segments[numSegments - 1].Position;
		}
	}

	public bool HasAnchor
	{
		get
		{
			return anchor != null || oppositeAnchor != null;
		}
	}

	void Awake()
	{
		xform = transform;
		if (anchor == null)
		{
			anchor = xform;
		}

		ropeRenderer = GetComponent<AdvancedRopeRenderer>();
	}

	RopeSegment anchorSegmentOne;
	RopeSegment anchorSegmentTwo;

	float airFrictionModifier;
	float springConstantModifier;
	float frictionConstantModifier;
	float springLengthModifier;

	[System.NonSerialized]
	public bool isDestroying;
	[System.NonSerialized]
	public float maxLifetime;
	[System.NonSerialized]
	public float lifetime;

	public float lengthModifier;

	/// <summary>
	/// lifetime runs down in Update and the GameObject is destroyed once it drops below zero;
	/// maxLifetime keeps the full duration.
	/// </summary>
	public void StartDestroying(float duration)
	{
		maxLifetime = duration;
		lifetime = duration;
		isDestroying = true;
	}

	/// <summary>
	/// Random.value lies in [0, 1], so each modifier adds up to its range; for example,
	/// randomSpringLength 0.02 lengthens every spring of this rope by between 0 and 0.02. These
	/// must be set before Init so that BuildRope reads the modified SpringLength.
	/// </summary>
	void Start()
	{
		airFrictionModifier = UnityEngine.Random.value * settings.randomAirFriction;
		springConstantModifier += UnityEngine.Random.value * settings.randomSpringConstant;
		frictionConstantModifier += UnityEngine.Random.value * settings.randomFrictionConstant;
		springLengthModifier += UnityEngine.Random.value * settings.randomSpringLength;

		if (needsWarmup)
		{
			Init(settings.warmupIterations);
		}
	}

	void OnEnable()
	{
		ObjectRegistry.ropes.Add(this);
	}

	void OnDisable()
	{
		ObjectRegistry.ropes.Remove(this);
	}

	public float CalculateLength()
	{
		float length = 0;
		RopeSegment prevSegment = segments[0];
		for (int i = 1; i < segments.Count; i++)
		{
			RopeSegment seg = segments[i];
			length += Vector2.Distance(seg.position, prevSegment.position);
			prevSegment = seg;
		}

		return length;
	}

	/// <summary>
	/// Order matters: the segments must exist before the anchors can pin the first and last ones,
	/// and pinning must come before warmup so the settling steps hang from the anchors.
	/// </summary>
	void Init(int warmupIterations)
	{
		if (oppositeAnchor != null)
		{
			BuildRope(transform.position, oppositeAnchor.position);
		}
		else
		{
			// With no far anchor, the rope starts hanging straight down at its rest length, nudged
			// up to 0.1 sideways; for example, 10 segments of 0.1 put the end 1 unit below the
			// start.
			BuildRope(transform.position, transform.position + new Vector3(UnityEngine.Random.Range(-.1f, .1f), -SpringLength * numSegments, 0));
		}

		SetAnchor(anchor);
		SetOppositeAnchor(oppositeAnchor);

		for (int iters = 0; iters < warmupIterations; iters++)
		{
			Simulate(Time.fixedDeltaTime);
		}
	}

	/// <summary>
	/// Unpins any previous first anchor, then pins segments[0] and snaps it onto the new transform.
	/// Passing null leaves the first segment free.
	/// </summary>
	public void SetAnchor(Transform anchor)
	{
		this.anchor = anchor;
		if (anchorSegmentOne != null)
		{
			anchorSegmentOne.anchored = false;
			anchorSegmentOne = null;
		}

		anchorSegmentOne = anchor == null ? null : segments[0];
		if (anchorSegmentOne != null)
		{
			anchorSegmentOne.anchored = true;
			anchorSegmentOne.position = anchor.position;
			anchorSegmentOne.z = anchor.position.z;
		}
	}

	public void SetOppositeAnchor(Transform anchor)
	{
		oppositeAnchor = anchor;
		if (anchorSegmentTwo != null)
		{
			// The old pinned segment may already have been taken out by RemoveSegment; in that
			// case its flag is left alone.
			if (segments.Contains(anchorSegmentTwo))
				anchorSegmentTwo.anchored = false;

			anchorSegmentTwo = null;
		}

		anchorSegmentTwo = anchor == null ? null : segments[segments.Count - 1];
		if (anchorSegmentTwo != null)
		{
			anchorSegmentTwo.anchored = true;
			anchorSegmentTwo.position = anchor.position;
			anchorSegmentTwo.z = anchor.position.z;
		}
	}

	/// <summary>
	/// Adopts a ready-made chain without building or pinning it; the given segments keep their own
	/// links.
	/// </summary>
	public void RuntimeInit(List<RopeSegment> segments)
	{
		this.segments.Clear();
		this.segments.AddRange(segments);
		numSegments = segments.Count;
	}

	/// <summary>
	/// Spreads the segments evenly from start to end. With 10 segments, segment i sits i/9 of the
	/// way along, so segment 0 is at start and segment 9 is at end.
	/// </summary>
	void BuildRope(Vector3 start, Vector3 end)
	{
		segments = new List<RopeSegment>();

		RopeSegment prevSegment = null;
		for (int i = 0; i < numSegments; i++)
		{
			RopeSegment seg = new RopeSegment();
			seg.rope = this;
			if (prevSegment != null)
				prevSegment.nextSegment = seg;
			seg.prevSegment = prevSegment;

			Vector3 position = Vector3.Lerp(start, end, (float)i / (float)(numSegments-1));
			seg.position = position;
			seg.z = position.z;
			seg.springLength = SpringLength;
			seg.mass = settings.segmentMass + UnityEngine.Random.value * settings.randomSegmentMass;
			seg.maxDist = settings.maxDist;

			segments.Add(seg);
			prevSegment = seg;
		}
	}

	RopeSegment MakeAnchor(RopeSegment segment)
	{
		segment.anchored = true;
		return segment;
	}

	void FixedUpdate()
	{
		var dt = Time.fixedDeltaTime;

		Simulate(dt);
	}

	/// <summary>
	/// Unity stops calling FixedUpdate when timeScale is 0, so here a step runs each frame instead,
	/// still using fixedDeltaTime.
	/// </summary>
	void Update()
	{
		if (Time.timeScale == 0 && simulateWhenPaused)
		{
			FixedUpdate();
		}

		if (isDestroying)
		{
			lifetime -= Time.deltaTime;
			if (lifetime < 0)
			{
				Destroy(gameObject);
			}
		}
	}

	/// <summary>
	/// Requires a pinned opposite anchor, because anchorSegmentTwo is used here without a null
	/// check.
	/// </summary>
	public void DetachEndpoint()
	{
		oppositeAnchor = null;
		anchorSegmentTwo.anchored = false;
		anchorSegmentTwo = null;
	}

	Vector2 GetAnchorPos(Vector3 worldPos)
	{
		if (dynamicAnchor && GameController.instance != null)
		{
			return GameController.instance.splitManager.GetSplitPosition(worldPos);
		}
		else
		{
			return new Vector2(worldPos.x, worldPos.y);
		}
	}


	/// <summary>
	/// Snaps the pinned segments again after this frame's Update calls, so the end positions follow
	/// anchors that moved during Update.
	/// </summary>
	void LateUpdate()
	{
		if (anchorSegmentOne != null)
		{
			anchorSegmentOne.position = GetAnchorPos(anchor.position);
		}

		if (anchorSegmentTwo != null)
		{
			anchorSegmentTwo.position = GetAnchorPos(oppositeAnchor.position);
		}
	}

	/// <summary>
	/// Pinned segments are snapped first so the springs pull toward the anchors' current positions;
	/// forces are rebuilt from zero every step.
	/// </summary>
	void Simulate(float dt)
	{
		if (anchorSegmentOne != null)
		{
			anchorSegmentOne.position = GetAnchorPos(anchor.position);
		}

		if (anchorSegmentTwo != null)
		{
			anchorSegmentTwo.position = GetAnchorPos(oppositeAnchor.position);
		}

		for (int i = 0; i < segments.Count; i++)
		{
			segments[i].force = Vector2.zero;
		}

		for (int i = 0; i < segments.Count - 1; i++)
		{
			RopeSegment segOne = segments[i];
			RopeSegment segTwo = segments[i + 1];
			ApplySpringForce(segOne, segTwo);

			// Every segment except the last gets wind, because this loop stops one short of the
			// end.
			segOne.force += windForce * settings.windForceScaler;
		}

		windForce = Vector2.zero;

		for (int i = 0; i < segments.Count; i++)
		{
			ApplyOtherForces(segments[i]);
			ResolveForces(segments[i], dt);
		}


	}

	/// <summary>
	/// Damped Hooke spring between neighbours. Example: dist 0.15, springLength 0.1 and
	/// springConstant 10000 give a pull of 500 that draws the two segments toward each other, equal
	/// and opposite.
	/// </summary>
	void ApplySpringForce(RopeSegment segOne, RopeSegment segTwo)
	{
		Vector2 delta = segOne.position - segTwo.position;
		float dist = delta.magnitude;
		float maximumDist = settings.maxDist;
		// A segment's own maxDist overrides the shared setting; 0 in both turns the limit off.
		if (segTwo.maxDist > 0)
		{
			maximumDist = segTwo.maxDist;
		}

		// Hard length limit: an unpinned segTwo is moved along the same line onto the limit, and
		// the spring then acts as if stretched to exactly maxDist.
		if (maximumDist > 0 && dist > maximumDist)
		{
			delta = delta.normalized * maximumDist;
			if (!segTwo.anchored)
			{
				segTwo.position = segOne.position - delta;
			}
			dist = maximumDist;
		}

		Vector2 force = Vector2.zero;
		// Segments at the same spot, such as one just made by AddNewSegment, get no spring push,
		// since there is no direction to push along.
		if (dist > 0)
		{
			force += delta / dist * (dist - segOne.springLength) * -(settings.springConstant + springConstantModifier);
		}
		force += -(segOne.velocity - segTwo.velocity) * (settings.frictionConstant + frictionConstantModifier);

		segOne.force += force;
		segTwo.force -= force;
	}

	void ApplyOtherForces(RopeSegment segment)
	{
		// Gravity is scaled by mass, so every segment falls with the same acceleration.
		Vector2 gravity = isCutSegment ? settings.cutGravity : settings.gravity;
		segment.force += gravity * segment.mass;
		segment.force += -segment.velocity * (settings.airFriction + airFrictionModifier);
	}

	/// <summary>
	/// Velocity is updated first and the new velocity moves the position. Pinned segments still
	/// gather forces but never move here.
	/// </summary>
	void ResolveForces(RopeSegment segment, float dt)
	{
		if (segment.anchored)
			return;

		segment.velocity += segment.force / segment.mass * dt;
		segment.position += segment.velocity * dt;
	}

	public void ApplyWind(Vector2 windForce)
	{
		this.windForce = windForce;
	}

	/// <summary>
	/// Gives the nearest point on the chain in 2D, with z set to 0, and the index of the first
	/// segment of the nearest pair. With fewer than two segments it returns worldPos and index -1.
	/// </summary>
	public Vector3 GetClosestPoint(Vector3 worldPos, out int segmentIndex)
	{
		RopeSegment seg = segments[0];
		float closestDist = float.MaxValue;
		int closestIndex = -1;
		Vector3 closestPt = worldPos;

		for (int i = 1; i < numSegments; i++)
		{
			RopeSegment nextSeg = segments[i];

			Vector2 closestPtOnLine = MathUtil.GetClosestPointOnLine(seg.position, nextSeg.position, worldPos, true);
			Debug.DrawLine(seg.position, nextSeg.position, Color.black);

			float dist = Vector2.Distance(closestPtOnLine, worldPos);
			if (dist < closestDist)
			{
				closestDist = dist;
				closestPt = closestPtOnLine;
				closestIndex = i - 1;
			}

			seg = nextSeg;
		}

		segmentIndex = closestIndex;
		return closestPt;
	}
	
	/// <summary>
	/// segmentIndex must be a valid index into segments. Each axis gets a speed from 10 to 15,
	/// multiplied by MathUtil.RandomSign().
	/// </summary>
	public void GetTapped(int segmentIndex, Vector3 position)
	{
		segments[segmentIndex].velocity = new Vector2(UnityEngine.Random.Range(10f, 15f) * MathUtil.RandomSign(), UnityEngine.Random.Range(10f, 15f) * MathUtil.RandomSign());

		if (settings.tapAudio != null)
		{
			AudioLibrary.sfxPoint(settings.tapAudio, position);
		}
	}

	//when end == false, the segment is added to the beginning (just after the first segment).
	public RopeSegment AddNewSegment(bool end = true)
	{
		// The new segment copies either the last segment or segments[1] and starts on top of it;
		// the springs then pull the two apart over the next steps.
		RopeSegment sampleSegment = segments[(end ? (segments.Count - 1) : 1)];
		RopeSegment newSeg = new RopeSegment();

		newSeg.rope = this;
		newSeg.force = sampleSegment.force;
		newSeg.velocity = sampleSegment.velocity;
		newSeg.position = sampleSegment.position;
		newSeg.springLength = sampleSegment.springLength;
		newSeg.mass = sampleSegment.mass;
		newSeg.z = sampleSegment.z;
		newSeg.maxDist = settings.maxDist;

		if (end)
		{
			segments.Add(newSeg);
			newSeg.prevSegment = sampleSegment;
			sampleSegment.nextSegment = newSeg;
		}
		else
		{
			segments.Insert(1, newSeg);
			newSeg.nextSegment = sampleSegment;
			sampleSegment.prevSegment = newSeg;
			newSeg.prevSegment = segments[0];
			segments[0].nextSegment = newSeg;
		}

		// Keeps numSegments equal to segments.Count, which EndPoint and GetClosestPoint depend on.
		numSegments++;

		return newSeg;
	}

	public RopeSegment RemoveSegment(bool end = true)
	{
		if (numSegments <= 3)
		{
			return null;
		}

		// The front side works at index 1, so segments[0], which SetAnchor pins, stays in place.
		int removeIndex = end ? (segments.Count - 1) : 1;
		RopeSegment removedSeg = segments[removeIndex];

		if (removedSeg.prevSegment != null)
		{
			removedSeg.prevSegment.nextSegment = removedSeg.nextSegment;
		}

		if (removedSeg.nextSegment != null)
		{
			removedSeg.nextSegment.prevSegment = removedSeg.prevSegment;
		}

		segments.RemoveAt(removeIndex);

		numSegments--;

		// With dt 0 no segment moves through integration, but anchors snap back and the maxDist
		// limit can pull the segment after the gap into place.
		Simulate(0);

		return removedSeg;
	}
}
