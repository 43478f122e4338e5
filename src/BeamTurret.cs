/*
 * Draws and simulates a laser beam each frame from the aimer's muzzle as a chain of reusable
 * BeamInstance segments. UpdateBeam resets the frame's counters and walks segments through
 * SimulateBeam, which keeps extending the chain off reflective surfaces and across shifted split
 * lines. It then runs any continuation beams that StartHittingCollider queued in splitBeams after
 * a kill. Each segment tracks its own hit collider from frame to frame, while the turret tracks
 * one endpoint collider that drives kills, robot and outlet power, and surface sounds.
 */
using UnityEngine;
using System.Collections.Generic;

public class BeamTurret : MonoBehaviour
{
	/// <summary>
	/// A queued continuation beam: the point it starts from and the direction it travels.
	/// </summary>
	private struct SplitBeamData
	{
		public Vector2 beamStart;
		public Vector2 beamDirection;
	}

	// Inside this class so that we don't have to worry about IL2CPP causing
	// everything to break.
	public enum TargetType
	{
		Dudes,
		Droids,
		All,
		None
	}

	/// <summary>
	/// One straight piece of the beam. Instances are reused by index across frames, so
	/// currentCollider still holds the previous frame's hit at this index, which is how a change of
	/// target is detected.
	/// </summary>
	public class BeamInstance
	{
		public Vector3 startPos;
		public Vector3 endPos;
		public Vector2 direction;
		public BeamTurret parent;
		public Collider2D currentCollider;
		public bool reflected;
		public Vector2 reflectionDirection;
		public bool crossedSplit;
		public Vector2 splitExitPoint;
		public bool isActive;

		public float beamLength = -1f;

		public BeamInstance(BeamTurret parent)
		{
			this.parent = parent;
			isActive = false;
		}

		/// <summary>
		/// Does nothing on an instance that is already active, so a segment reused every frame
		/// keeps its collider and reflection state instead of restarting its hit.
		/// </summary>
		public void Startup()
		{
			if(isActive) return;
			currentCollider = null;
			beamLength = -1f;
			reflected = false;
			isActive = true;
		}

		/// <summary>
		/// Ends any current hit, which clears reflected, before marking the instance free.
		/// </summary>
		public void Shutdown()
		{
			if(!isActive) return;
			if(currentCollider != null)
			{
				StopHittingCollider(currentCollider);
			}
			currentCollider = null;
			isActive = false;
		}


		/// <summary>
		/// Casts from startPosition along direction for the remaining range, ends the segment at
		/// the first hit, and ends it earlier where it crosses a shifted split line. The shared
		/// one-entry raycastResults buffer must still hold this cast's hit when
		/// UpdateHittingCollider reads its normal.
		/// </summary>
		public void UpdateSegment(Vector2 startPosition, Vector2 direction, float range)
		{
			this.direction = direction;
			// Shift the starting position forward as we walk around
			this.startPos = startPosition + direction * 0.001f;
			// endPos is measured from the unshifted start, so the full range is kept; for example,
			// range 3 from (0,0) along +x ends at (3,0).
			this.endPos = startPosition + direction * range;
			crossedSplit = false;
			// Additional masking here:
			SplitData currentSplit = GameController.instance.splitManager.CurrentSplit;
			// With no hit, the split check below is skipped and the segment runs its full length.
			if(Physics2D.LinecastNonAlloc(this.startPos, this.endPos, raycastResults, parent.raycastLayerMask.value) > 0)
			{
				// Save off the beam endpoint and cache hit colliders for other game object interactions later

				endPos = raycastResults[0].point;
				Collider2D collider = raycastResults[0].collider;
				if(currentSplit != null)
				{
					// Only a split whose sides are shifted by more than 0.1 units (squared length
					// above 0.01) can cut the beam.
					if(currentSplit.rightTangentShift.sqrMagnitude > 0.01f || currentSplit.leftTangentShift.sqrMagnitude > 0.01f)
					{
						bool startSide = currentSplit.GetSide(this.startPos);
						bool endSide = currentSplit.GetSide(this.endPos);

						if(startSide != endSide)
						{
							// Get the actual split position
							var result = Vector2.zero;
							// The split line at z 0 is moved by the shift of the side the beam
							// starts on, so the crossing is found on that side's shifted copy of
							// the line.
							var segment = currentSplit.GetLineAtZ(0f);
							if(startSide)
							{
								// Shift left on right
								segment.start += currentSplit.rightTangentShift;
								segment.end += currentSplit.rightTangentShift;
							}
							else
							{
								segment.start += currentSplit.leftTangentShift;
								segment.end += currentSplit.leftTangentShift;
							}

							if(Util.IntersectLineSegmentsV2(this.startPos, this.endPos, segment.start, segment.end, out result))
							{
								this.endPos = result;
								// A split crossing counts as no hit, so any collider this index
								// was hitting is stopped below.
								collider = null;
								crossedSplit = true;
								// The exit point jumps across the gap by the difference of the two
								// shifts, added when the end lies on the true side and subtracted
								// otherwise; the continuing beam keeps its direction.
								this.splitExitPoint = result + (endSide ? 1 : -1) * (currentSplit.rightTangentShift - currentSplit.leftTangentShift);
								this.splitExitPoint -= direction * 0.1f; // Move a tiny bit inward so the next hit is preserved
							}
						}
					}
				}
				// Stop or start targeting objects
				if(collider != currentCollider)
				{
					if(currentCollider != null)
					{
						StopHittingCollider(currentCollider);
					}
					currentCollider = collider;
					if(collider != null)
					{
						BeginHittingCollider(collider);
					}
				}
				if(currentCollider != null)
				{
					UpdateHittingCollider(currentCollider);
				}
			}
			else if(currentCollider != null)
			{
				StopHittingCollider(currentCollider);
				currentCollider = null;
			}

			// Measured after any shortening, so SimulateBeam subtracts exactly the drawn length
			// from the remaining range.
			beamLength = Vector2.Distance(startPos, endPos);
		}

		/// <summary>
		/// A segment reflects only when the hit piece's root SplittableMesh is reflective;
		/// reflected then stays set for as long as the same collider keeps being hit.
		/// </summary>
		private void BeginHittingCollider(Collider2D collider)
		{
			SplittableMesh sm = collider.GetComponent<SplittableMesh>();

			if(sm != null)
			{
				SplittableMesh root = sm.rootSplittableMesh;

				if(root.isReflective)
				{
					reflected = true;
				}
			}
		}

		/// <summary>
		/// Static, so every instance of every turret shares this one-hit buffer.
		/// </summary>
		static RaycastHit2D[] raycastResults = new RaycastHit2D[1];
		private void StopHittingCollider(Collider2D collider)
		{
			reflected = false;
		}

		/// <summary>
		/// Recomputed every frame from this frame's cast, so the bounce follows both the aim and
		/// the surface normal.
		/// </summary>
		private void UpdateHittingCollider(Collider2D collider)
		{
			if(reflected)
			{
				reflectionDirection
					= Vector2.Reflect(endPos - startPos, raycastResults[0].normal).normalized;
			}
		}
	}

	public float angle;
	public bool beamActive = true;
	public MeshFilter beamMesh;
	public float beamWidth;
	public float beamWidthJitter;
	public float beamUVScalerJitter;
	public float beamCornerSize = 1.0f;
	public float beamCornerSizeJitter;
	public Color beamColor;
	public float beamRandomness;
	public float beamSlideScaler;
	public float beamUVScaler = 1f;
	public float aimerRotateSpeed = 20f;
	public float range = 5f;
	public Transform aimer;
	public LayerMask raycastLayerMask;
	public float muzzleLength = 0.5f;
	public bool killsEnemies = true;
	public bool killsCritters = true;
	public int maxReflections;
	public bool powersRobots;
	public float beamDistScaler;
	public float beamZ;

	/// <summary>
	/// Grows on demand in GetBeam and never shrinks; only the first activeBeams entries are in use
	/// this frame.
	/// </summary>
	public List<BeamInstance> beamInstances = new List<BeamInstance>();
	int activeBeams = 0;
	private LineDrawer lineDrawer;
	[System.NonSerialized]
	public Transform xform;
	[System.NonSerialized]
	public Vector3 endpoint;
	float lastAimerAngle;

	/// <summary>
	/// The previous frame's beamActive, used to detect on and off transitions for sounds.
	/// </summary>
	bool wasBeamActive;

	/// <summary>
	/// Both Switchable and Powered callbacks re-evaluate beamActive. The first UpdateBeam runs with
	/// allowOneShotSFX off, so a beam that is already on at load starts its loop sound without the
	/// start or hit one-shots.
	/// </summary>
	void Start()
	{
		xform = transform;
		lastAimerAngle = this.angle;
		lineDrawer = new LineDrawer(xform);
		beamMesh.sharedMesh = lineDrawer.Mesh;

		// Start the beam update that can produce SFX
		Switchable.Initialize(this, UpdateStatus, UpdateStatus);
		Powered.Initialize(this, UpdateStatus, UpdateStatus);
		allowOneShotSFX = false;
		UpdateStatus();
		UpdateBeam();
		allowOneShotSFX = true;

	}

	/// <summary>
	/// The beam is on only while it is both switched on and powered.
	/// </summary>
	public void UpdateStatus()
	{
		beamActive = Switchable.IsSwitchedOn(this) && Powered.HasPower(this);
	}

	/// <summary>
	/// Returns the instance at index and activates it, appending a new one when the list is too
	/// short. Indices are requested in order from 0, so a call adds at most one instance.
	/// </summary>
	public BeamInstance GetBeam(int index)
	{
		BeamInstance beamSeg = null;
		if(beamInstances.Count > index)
		{
			beamSeg = beamInstances[index];
		}
		else
		{
			beamSeg = new BeamInstance(this);
			this.beamInstances.Add(beamSeg);
		}
		beamSeg.Startup();
		return beamSeg;
	}

	void OnEnable()
	{
		ObjectRegistry.lasers.Add(this);
	}

	/// <summary>
	/// Resetting wasBeamActive makes the next enabled frame play the start sound and loop again.
	/// </summary>
	void OnDisable()
	{
		ObjectRegistry.lasers.Remove(this);

		ShutdownAllBeams();
		wasBeamActive = false;
	}

	/// <summary>
	/// Turned off only during Start's first update, to silence one-shot sounds.
	/// </summary>
	bool allowOneShotSFX = true;
	/// <summary>
	/// Clears the mesh, ends the turret's endpoint hit and every segment's hit, and stops both
	/// looping sounds. The endpoint hit is ended against the last list entry, which exists whenever
	/// currentCollider is set, because a segment had to be simulated to set it.
	/// </summary>
	void ShutdownAllBeams()
	{
		if(activeBeams > 0)
		{
			this.lineDrawer.Clear();
		}
		if(currentCollider != null)
		{
			StopHittingCollider(currentCollider, this.beamInstances[beamInstances.Count - 1]);
		}
		currentCollider = null;
		foreach(var beamInstance in beamInstances)
		{
			beamInstance.Shutdown();
		}
		activeBeams = 0;
		if(audioLoop != null)
		{
			audioLoop.Stop(Globals.instance.rtpcFadeoutDefault);
			audioLoop = null;
		}
		if(surfaceSound != null)
		{
			surfaceSound.Stop(Globals.instance.rtpcFadeoutDefault);
			surfaceSound = null;
		}
	}

	TatInstance audioLoop;
	/// <summary>
	/// On on/off transitions plays sounds; while on, rebuilds the whole beam mesh each frame with
	/// jittered texture offset, UV scale and width.
	/// </summary>
	void UpdateBeam()
	{
		if(!beamActive && wasBeamActive)
		{
			ShutdownAllBeams();
			if(allowOneShotSFX)
			{
				this.SFXTrigger(AudioLibrary.instance.laserStop);
				if(audioLoop != null)
				{
					audioLoop.Stop(Globals.instance.rtpcFadeoutDefault);
					audioLoop = null;
				}
			}
		}
		else if(beamActive && !wasBeamActive)
		{
			if(allowOneShotSFX)
			{
				this.SFXTrigger(AudioLibrary.instance.laserStart);
			}
			audioLoop = this.SFXTrigger(AudioLibrary.instance.laserLoop);
		}

		this.wasBeamActive = beamActive;

		if(!beamActive)
		{
			return;
		}

		int lastActiveBeams = activeBeams;

		// The time term slides the texture along the beam; with beamSlideScaler 2, after 3 seconds
		// the offset is 6 plus up to beamRandomness.
		lineDrawer.uvStart = UnityEngine.Random.value * this.beamRandomness + Time.time * this.beamSlideScaler;
		lineDrawer.color = beamColor;
		lineDrawer.uvScaler = this.beamUVScaler + UnityEngine.Random.value * this.beamUVScalerJitter;
		lineDrawer.width = this.beamWidth + this.beamWidthJitter * UnityEngine.Random.value;

		lineDrawer.Begin();

		Vector2 startingDirection = aimer.transform.up;
		Vector2 startingPosition = transform.position + (Vector3)startingDirection * this.muzzleLength;
		// The muzzle point is mapped through the split manager before any casting.
		startingPosition = GameController.instance.splitManager.GetSplitPosition(startingPosition);

		// Reset once per frame, so queued continuation beams share the main beam's range budget
		// and segment indices.
		StartBeamSim();
		SimulateBeam(startingDirection, startingPosition);

		const int kMaxLoopIterationsBecauseFuck = 10; // If you run into this, we have a problem.
		int numLoopIterations = 0;
		// A queued beam can queue more when it kills too, so at most 10 are run per frame; any
		// left stay in splitBeams for the next frame.
		while(splitBeams.Count > 0 && numLoopIterations < kMaxLoopIterationsBecauseFuck)
		{
			// Handle this a little differently to make sure you can drive the splitter forever
			numLoopIterations++;
			var newBeam = splitBeams[0];
			splitBeams.RemoveAt(0);
			SimulateBeam(newBeam.beamDirection, newBeam.beamStart);
		}

		lineDrawer.Finish();

		// Segments used last frame but not this frame are shut down from the end, ending their
		// hits; with 4 last frame and 2 now, indices 3 then 2 are shut down.
		for(; lastActiveBeams > activeBeams; lastActiveBeams--)
		{
			this.beamInstances[lastActiveBeams - 1].Shutdown();
		}

		if(audioLoop != null)
		{
			// The loop sound is placed at the point on the beam nearest the camera.
			Vector2 camPosition = GameController.instance.cameraController.xform.position;
			audioLoop.SetPosition(GetPointClosestToBeam(startingPosition, camPosition));
		}
	}

	/// <summary>
	/// Frame-wide counters that SimulateBeam advances across every beam it follows.
	/// </summary>
	int beamIndex;
	float usedBeamLength;
	private void StartBeamSim()
	{
		this.beamIndex = 0;
		this.usedBeamLength = 0;
		this.activeBeams = 0;
	}

	private List<SplitBeamData> splitBeams = new List<SplitBeamData>();
	/// <summary>
	/// Follows one beam from startPosition, drawing each segment in the turret's local space, until
	/// a non-reflecting surface, the range limit or the reflection limit ends it. Only the final
	/// segment's collider reaches UpdateBeamEndpoint.
	/// </summary>
	private void SimulateBeam(Vector2 direction, Vector2 startPosition)
	{
		BeamInstance beam = null;
		Vector3 currentBeamHit;
		Vector3 localStartPosition = xform.InverseTransformPoint(startPosition);
		this.lineDrawer.StartNewLine(localStartPosition);
		this.lineDrawer.AddCornerCap(localStartPosition, this.beamCornerSize + this.GetBeamCornerJitter());
		while(true)
		{
			beam = this.GetBeam(this.beamIndex);
			this.beamIndex++;
			activeBeams++;

			// Remaining range: with range 5 and 3.2 already used, this segment may reach at most
			// 1.8 units.
			beam.UpdateSegment(startPosition, direction, this.range - this.usedBeamLength);

			currentBeamHit = xform.InverseTransformPoint(beam.endPos);
			lineDrawer.AddPoint(currentBeamHit);

			this.usedBeamLength += beam.beamLength;

			// Handle continuing the beam past reflections or splits
			if(beam.crossedSplit)
			{
				// Good news, we get to split without an angle jitter
				startPosition = beam.splitExitPoint;
			}
			else if(beam.reflected)
			{
				// beamIndex counts every segment this frame, including split crossings and queued
				// beams; with maxReflections 2, a reflection on the third or any later segment
				// ends the beam there.
				if(this.beamIndex > this.maxReflections) break;
				direction = beam.reflectionDirection;
				startPosition = beam.endPos;
				lineDrawer.AddCornerCap(currentBeamHit, this.beamCornerSize + this.GetBeamCornerJitter());
			}
			else
			{
				// Didn't hit anything reflective, all done
				break;
			}
		}

		// Each beam end, main or queued, is passed in turn to the single turret-level
		// currentCollider.
		UpdateBeamEndpoint(beam.currentCollider, beam);

		// Holds the end of whichever beam was simulated last.
		endpoint = beam.endPos;
		lineDrawer.AddCornerCap(currentBeamHit, this.beamCornerSize + this.GetBeamCornerJitter());
	}

	/// <summary>
	/// Starts from the muzzle point and keeps the nearest point on any active segment, comparing
	/// squared distances.
	/// </summary>
	Vector2 GetPointClosestToBeam(Vector2 startPos, Vector2 pt)
	{
		Vector2 result = startPos;
		float sqrDist = Vector2.SqrMagnitude(startPos - pt);
		for(int i = 0; i < activeBeams; i++)
		{
			BeamInstance beam = GetBeam(i);
			Vector2 ptOnLine = LineSegment.ClosestPointOnLineSegment(beam.startPos, beam.endPos, pt);
			float newDist = Vector2.SqrMagnitude(ptOnLine - pt);
			if(newDist < sqrDist)
			{
				sqrDist = newDist;
				result = ptOnLine;
			}
		}
		return result;
	}

	public float GetBeamCornerJitter()
	{
		return UnityEngine.Random.value * this.beamCornerSizeJitter;
	}

	/// <summary>
	/// Used only by the editor gizmo; always white, whatever beamColor is.
	/// </summary>
	public Color BeamColor
	{
		get
		{
			return Color.white;
		}
	}
	
	/// <summary>
	/// The beam is rebuilt before a new angle is applied, so it uses the aimer rotation from before
	/// this frame's change.
	/// </summary>
	private void LateUpdate()
	{
		UpdateBeam();

		// A changed aim angle turns the aimer and makes its mesh re-split.
		if(angle != lastAimerAngle)
		{
			UpdateAimerRotation();
			aimer.GetComponent<SplittableMesh>().DynamicResplit();
		}
		lastAimerAngle = angle;
	}

	private void UpdateAimerRotation()
	{
		// An angle of 180 gives no rotation; 270 turns the aimer 90 degrees about z.
		this.aimer.transform.localRotation = Quaternion.AngleAxis(this.angle - 180, Vector3.forward);
	}

	Collider2D currentCollider;
	LaserOutlet currentOutlet;
	/// <summary>
	/// Hits on any piece of a split mesh are mapped to the root mesh's first collider, so moving
	/// across pieces doesn't restart the hit. A new collider gets start effects; the same collider
	/// gets per-frame updates.
	/// </summary>
	public void UpdateBeamEndpoint(Collider2D collider, BeamInstance segment)
	{
		if(collider != null)
		{
			SplittableMesh sm = collider.GetComponent<SplittableMesh>();
			if(sm != null)
			{
				collider = sm.rootSplittableMesh.GetCollider(0);
			}
		}
		if(collider != currentCollider)
		{
			if(currentCollider != null)
			{
				StopHittingCollider(currentCollider, segment);
			}
			currentCollider = collider;
			if(currentCollider != null)
			{
				StartHittingCollider(collider, segment);
			}
		}
		else if(currentCollider != null)
		{
			UpdateHittingCollider(currentCollider, segment);
		}
	}

	/// <summary>
	/// A laser-killed critter lets the beam pass through it: a continuation from the hit point in
	/// the same direction is queued for this frame's loop.
	/// </summary>
	private void StartHittingCollider(Collider2D collider, BeamInstance segment)
	{
		// Handle killing critters
		if(collider.GetComponent<WalkyDude>() != null)
		{
			WalkyDude dude = collider.GetComponent<WalkyDude>();
			bool wasKilled = false;
			// Critters that need power are never killed by the beam.
			if(killsEnemies && dude.isEnemy && !dude.needsPower)
			{
				dude.Die(WalkyDude.DeathType.Laser);
				wasKilled = true;
			}
			if(killsCritters && !dude.isEnemy && !dude.needsPower)
			{
				dude.Die(WalkyDude.DeathType.Laser);
				wasKilled = true;
			}

			if(wasKilled)
			{
				SplitBeamData toAdd = new SplitBeamData();
				toAdd.beamStart = segment.endPos;
				toAdd.beamDirection = segment.direction;
				this.splitBeams.Add(toAdd);
			}
		}
		// Handle powering robots
		if(powersRobots && collider.GetComponent<PoweredCritter>() != null)
		{
			PoweredCritter robot = collider.GetComponent<PoweredCritter>();
			robot.SetPower(true);
		}
		SplittableMesh sm = collider.GetComponent<SplittableMesh>();
		if(sm != null)
		{
			SplittableMesh rootMesh = sm.rootSplittableMesh;
			LaserOutletTarget loTarget = rootMesh.GetComponent<LaserOutletTarget>();
			// The outlet is looked up on the root mesh, so hitting any piece powers it; a missing
			// target clears it.
			currentOutlet = loTarget != null ? loTarget.outlet : null;
			UpdateLaserOutlet(segment);
		}

		if(this.allowOneShotSFX)
		{
			// Priority for the one-shot sound: outlet first, then reflection, then plain surface.
			TatSoundObject hitSFX = null;
			if(currentOutlet != null)
			{
				hitSFX = AudioLibrary.instance.laserPowerdishHit;
			}
			else if(segment.reflected)
			{
				hitSFX = AudioLibrary.instance.laserDeflected;
			}
			else
			{
				hitSFX = AudioLibrary.instance.laserSurfaceHit;
			}
			if(hitSFX != null)
			{
				AudioLibrary.sfxPoint(hitSFX, segment.endPos);
			}
		}
		// The surface loop starts even when one-shot sounds are off.
		this.surfaceSound = AudioLibrary.sfxPoint(AudioLibrary.instance.laserSurfaceLoop, segment.endPos, 0.0f);
		this.surfaceSoundSpeed.Init(segment.endPos);
	}

	public SoundSpeedModifier surfaceSoundSpeed;
	private void UpdateHittingCollider(Collider2D collider, BeamInstance segment)
	{
		UpdateLaserOutlet(segment);
		if(this.surfaceSound != null)
		{
			surfaceSoundSpeed.Update(segment.endPos, this.surfaceSound);
			this.surfaceSound.SetPosition(segment.endPos);
		}
	}
	private TatInstance surfaceSound;
	/// <summary>
	/// Removes power from robots, from critters that need power and from the outlet, and stops the
	/// surface loop.
	/// </summary>
	private void StopHittingCollider(Collider2D collider, BeamInstance segment)
	{
		if(collider.GetComponent<WalkyDude>() != null)
		{
			WalkyDude dude = collider.GetComponent<WalkyDude>();
			if(dude.needsPower)
				dude.SetPowered(false);
		}
		if(powersRobots && collider.GetComponent<PoweredCritter>() != null)
		{
			PoweredCritter robot = collider.GetComponent<PoweredCritter>();
			robot.SetPower(false);
		}
		if(currentOutlet != null)
		{
			currentOutlet.SetPower(false);
			currentOutlet = null;
		}
		if(this.surfaceSound != null)
		{
			this.surfaceSound.Stop(Globals.instance.rtpcFadeoutDefault);
			this.surfaceSound = null;
		}
	}

	private void UpdateLaserOutlet(BeamInstance segment)
	{
		// Power follows the outlet's own check of this turret and segment, which is re-run every
		// frame of the hit.
		if(currentOutlet)
		{
			if(currentOutlet.IsBeamValid(this, segment))
			{
				currentOutlet.SetPower(true);
			}
			else
			{
				currentOutlet.SetPower(false);
			}
		}
	}
	
	/// <summary>
	/// Editor preview: applies the angle to the aimer and draws one unreflected cast from the
	/// turret's position rather than from the muzzle.
	/// </summary>
	public void OnDrawGizmosSelected()
	{
		UpdateAimerRotation();
		Vector2 endPos;
		Vector2 localAimerUp = this.aimer.transform.up;
		endPos = (Vector2)this.transform.position + localAimerUp * this.range;

		RaycastHit2D[] results = new RaycastHit2D[1];
		if(Physics2D.LinecastNonAlloc(this.transform.position, endPos, results, this.raycastLayerMask.value) > 0)
		{
			endPos = results[0].point;
		}

		Gizmos.color = BeamColor;
		Gizmos.DrawLine(this.transform.position, endPos);
	}
}
