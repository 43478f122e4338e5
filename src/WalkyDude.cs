/*
 * Runs one critter. Awake caches its components, builds one instance of every AI state and
 * registers the critter in the ObjectRegistry lists; Start then picks the first state, unless a
 * state was already set. Each physics step senses the ground, carries the body with a moving
 * platform, and turns the two motor flags into horizontal velocity. It also watches for being
 * stuck, falling, squished, buried or near an enemy, all before the current state's FixedUpdate
 * runs. Each frame the wall, edge and hop sensors are refreshed for the state to read, and the
 * body is eased toward the ground angle. Die and ReachExit set flags that stop this sensing and
 * motor work.
 */
using UnityEngine;
using System.Collections;
using Spine.Unity;

/// <summary>
/// The critter: physics body, sensors and motors under the control of its current CritterAIState.
/// Sensor distances are world units: wall rays start wallCheckYOffset (+ i * wallCheckYInterval)
/// above the feet and reach wallDistance past the body; edge rays drop from centre height
/// edgeCheckOffset / edgeFarCheckOffset past the body front and reach edgeDistance / farEdgeDistance
/// below the feet.
/// </summary>
public class WalkyDude : MonoBehaviour, IArcTarget
{
	public enum DeathType { DeathArea, Squished, InTerrain, Laser, Electrified, Enemy, Drip }
	public enum Direction { Left, Right }
	public enum Type { Blue, Red, Orange, Robo }

	public Type type;
	public Direction direction = Direction.Right;
	/// <summary>
	/// Base horizontal speed; ApplyMotors multiplies it by the custom, overlap and tap scalers, and
	/// by powerLevel for critters that need power.
	/// </summary>
	public float maxSpeed = 1f;

	public Transform xform;
	public Rigidbody2D body;
	public CircleCollider2D circleCollider;
	public SkeletonAnimation brent;
	public MeshRenderer meshRenderer;
	public WalkyDudeConfig config;
	public WalkyDudeAudioLibrary soundConfig;
	public WalkyDudeSpineEventHandler spineEvents;
	public CritterBlink blink;
	public WorldObject worldObject;
	public GameObject shippyDudePrefab;

	/// <summary>
	/// Chooses which registry list the critter joins and which side of CheckEnemies it takes; an
	/// enemy's death skips analytics, the dead count and the level restart.
	/// </summary>
	public bool isEnemy;
	/// <summary>
	/// Only read when isEnemy is false.
	/// </summary>
	public bool killsEnemies;
	/// <summary>
	/// When set, motor speed is scaled by powerLevel, or made zero while unpowered, and arcs are
	/// passed to a PoweredCritter instead of electrocuting.
	/// </summary>
	public bool needsPower;
	public bool startSleeping;
	public bool checkEdgeDropoffs = true;
	public bool jumpOffEdges;
	public bool canHopGaps;
	public bool canEscherJump;
	public bool canEdgeBalance;
	public bool canEnterShip = true;
	public bool canBeTracked = true;
	/// <summary>
	/// Stops taps from counting toward the secret state; the speed boost still applies.
	/// </summary>
	public bool cancelEaster;
	public bool restartLevelOnDeath = true;
	public bool skipBeginLevelStateChange;

	public string walkAnimName = "walk";
	public string swimAnimName = "swim";
	public string hopAnimName = "";
	public string stuckInRopeAnim = "stuck";
	public string defaultLevelStartAnim = "idle";
	public string[] levelStartAnims = new string[0];
	public string[] levelStartWaterAnims = new string[0];
	public float hopAnimTimeScale = 1f;
	public float hopAnimSyncTime;
	public float animationWalkScaler = 1f;
	public float animationWalkScalerMAX = 2f;

	public float tapSpeedBoost = 2f;
	public float tapBoostTime = 1f;
	public float tapAnimSpeedup = 2f;
	/// <summary>
	/// Taps needed before the secret state, all inside one chain of tap boosts.
	/// </summary>
	public int secretTapCount = 5;
	/// <summary>
	/// Used both as the tween length to the ship quarters and as the wait before the critter is
	/// removed.
	/// </summary>
	public float enterShipTime = 0.5f;
	public float inTerrainDeathTime = 0.25f;
	public float deathAreaRadiusModifier;

	/// <summary>
	/// Null until Start or an earlier SetState, and set back to null by Die.
	/// </summary>
	[System.NonSerialized] public CritterAIState currentState;
	[System.NonSerialized] public CritterWalkState walkState;
	[System.NonSerialized] public CritterStuckState stuckState;
	[System.NonSerialized] public CritterGapHopState gapHopState;
	[System.NonSerialized] public CritterJumpState jumpState;
	[System.NonSerialized] public CritterFallState fallState;
	[System.NonSerialized] public CritterEdgeBalanceState edgeBalanceState;
	[System.NonSerialized] public CritterLevelStartState levelStartState;
	[System.NonSerialized] public CritterPlayAnimState playAnimState;
	[System.NonSerialized] public CritterRagdollState ragdollState;
	[System.NonSerialized] public CritterSecretState secretState;
	[System.NonSerialized] public CritterSleepingState sleepingState;
	[System.NonSerialized] public CritterElectrocutedState electrocutedState;
	[System.NonSerialized] public CritterWaitState waitState;
	[System.NonSerialized] public CritterAttackState attackState;
	/// <summary>
	/// Private setter, so only Awake assigns these two states.
	/// </summary>
	public CritterEscherTransferState EscherTransferState { get; private set; }
	public CritterRopeStuckState RopeStuckState { get; private set; }

	/// <summary>
	/// Motors drive only when exactly one of the two is set; both or neither means no motor force,
	/// and UpdateStuck then resets its tracking.
	/// </summary>
	[System.NonSerialized] public bool leftMotor, rightMotor;
	[System.NonSerialized] public float customSpeedScaler = 1f;
	[System.NonSerialized] public float overlapSpeedScaler = 1f;
	[System.NonSerialized] public float tapSpeedScaler = 1f;
	[System.NonSerialized] public float powerLevel = 1f;
	[System.NonSerialized] public bool isPowered = true;
	[System.NonSerialized] public bool isOnGround, isInWater, isRolling, isStuck, isDead, reachedExit;
	[System.NonSerialized] public int deepInWater;
	/// <summary>
	/// floorAngle is eased toward the ground angle in Update; defaultAngle is added on top when the
	/// rotation is written.
	/// </summary>
	[System.NonSerialized] public float floorAngle, defaultAngle;
	/// <summary>
	/// Rewritten every frame by CheckSensors while on ground or in water, and cleared while
	/// airborne.
	/// </summary>
	[System.NonSerialized] public bool bumpSensor, dropoffSensor, hopSensor, steepSlopeSensor;
	/// <summary>
	/// Number of consecutive frames the matching sensor has been true; the first false frame resets
	/// it to zero.
	/// </summary>
	[System.NonSerialized] public int dropoffSensorCount, steepSlopeSensorCount;
	/// <summary>
	/// World-space radius, the collider radius times the absolute x scale; recomputed each physics
	/// step because scale can be tweened.
	/// </summary>
	[System.NonSerialized] public float radius;
	[System.NonSerialized] public int defaultSortingOrder;
	/// <summary>
	/// 1 and 2 select the two background masks; any other value selects the main layer mask.
	/// </summary>
	public int backgroundLayerIndex;
	[System.NonSerialized] public BackgroundLayer backgroundLayer;
	[System.NonSerialized] public MovingPlatform movingPlatform;

	int sensorMask;
	Collider2D groundCollider;
	/// <summary>
	/// groundAngle is in degrees; groundDistance is the drop from the ground-ray origin to the
	/// chosen hit; gapHeightDelta is written by CanHopGap and read by GapHop.
	/// </summary>
	float groundAngle, groundDistance, gapHeightDelta;
	float freefallTimer, stuckTimer, insideTimer, squish, squishVelocity, tapBoostEnd;
	int tapCount, recentCount, recentIndex;
	/// <summary>
	/// Ring of the last five physics-step positions, used to measure movement over five steps.
	/// </summary>
	Vector2[] recentPositions = new Vector2[5];
	/// <summary>
	/// Shared one-slot buffer; only whether any overlap exists is read, so one result is enough.
	/// </summary>
	static Collider2D[] overlapResults = new Collider2D[1];

	/// <summary>
	/// -1 for left, +1 for right; multiplies the x of every sensor ray, jump and hop.
	/// </summary>
	public float DirectionScaler {
		get { return direction == Direction.Left ? -1f : 1f; }
	}

	public bool IsOnscreen {
		get { return GameController.instance.cameraController.IsPointOnscreen(xform.position); }
	}

	/// <summary>
	/// An inactive object always reports false.
	/// </summary>
	public bool IsInsideCollider {
		get { return gameObject.activeInHierarchy && Physics2D.OverlapPointNonAlloc(xform.position, overlapResults, sensorMask) > 0; }
	}

	/// <summary>
	/// Taps only count while the critter is walking.
	/// </summary>
	public bool CanBeTapped {
		get { return !isDead && !reachedExit && enabled && currentState == walkState; }
	}

	public Vector3 ArcPosition {
		get { return xform.position; }
	}

	public Transform ArcTransform {
		get { return xform; }
	}

	public bool CanReceiveArc () {
		return !isDead && !reachedExit && enabled;
	}

	/// <summary>
	/// meshRenderer is taken from brent, so brent has to be resolved first, and the default sorting
	/// order is stored before water or ship entry change it.
	/// </summary>
	void Awake () {
		xform = transform;
		if (body == null) body = GetComponent<Rigidbody2D>();
		if (circleCollider == null) circleCollider = GetComponent<CircleCollider2D>();
		if (worldObject == null) worldObject = GetComponent<WorldObject>();
		if (brent == null) brent = GetComponentInChildren<SkeletonAnimation>();
		if (meshRenderer == null) meshRenderer = brent.GetComponent<MeshRenderer>();
		if (spineEvents == null) spineEvents = GetComponentInChildren<WalkyDudeSpineEventHandler>();
		defaultSortingOrder = meshRenderer.sortingOrder;
		UpdateSensorMask();
		radius = circleCollider.radius * Mathf.Abs(xform.localScale.x);
		var target = GetComponent<BulletTarget>();
		// A bullet kill is routed through Die, so it gets the same death handling as every other
		// cause.
		if (target != null) target.OnDie = () => Die(DeathType.Enemy);

		walkState = NewState(new CritterWalkState());
		stuckState = NewState(new CritterStuckState());
		gapHopState = NewState(new CritterGapHopState());
		jumpState = NewState(new CritterJumpState());
		fallState = NewState(new CritterFallState());
		edgeBalanceState = NewState(new CritterEdgeBalanceState());
		levelStartState = NewState(new CritterLevelStartState());
		playAnimState = NewState(new CritterPlayAnimState());
		ragdollState = NewState(new CritterRagdollState());
		secretState = NewState(new CritterSecretState());
		sleepingState = NewState(new CritterSleepingState());
		electrocutedState = NewState(new CritterElectrocutedState());
		waitState = NewState(new CritterWaitState());
		attackState = NewState(new CritterAttackState());
		EscherTransferState = NewState(new CritterEscherTransferState());
		RopeStuckState = NewState(new CritterRopeStuckState());

		// Registered for the whole life, even while disabled (prison, cable car).
		ObjectRegistry.allCritters.Add(this);
		(isEnemy ? ObjectRegistry.enemyCritters : ObjectRegistry.friendlyCritters).Add(this);
		ObjectRegistry.arcTargets.Add(this);
	}

	/// <summary>
	/// Called from Awake and from SetBackgroundLayer, so the sensor rays follow the layer the
	/// critter is on.
	/// </summary>
	void UpdateSensorMask () {
		sensorMask = backgroundLayerIndex == 1 ? config.backgroundLayerMask.value
			: backgroundLayerIndex == 2 ? config.backgroundLayerTwoMask.value : config.layerMask.value;
	}

	/// <summary>
	/// Generic, so the caller gets the concrete state type back for its typed field.
	/// </summary>
	T NewState<T> (T state) where T : CritterAIState {
		InitState(state);
		return state;
	}

	void Start () {
		SetDirection(direction);
		// Capsules and powered critters may already have set a state.
		if (currentState == null) {
			// The cast gives both branches of the conditional one type.
			SetState(startSleeping ? (CritterAIState)sleepingState : levelStartState);
		}
	}

	/// <summary>
	/// Unregistering from lists the critter never joined is harmless, because List.Remove just
	/// returns false.
	/// </summary>
	void OnDestroy () {
		Unregister();
		if (movingPlatform != null) movingPlatform.RemoveDude(this);
		if (backgroundLayer != null) backgroundLayer.critters.Remove(this);
	}

	void Unregister () {
		ObjectRegistry.allCritters.Remove(this);
		ObjectRegistry.friendlyCritters.Remove(this);
		ObjectRegistry.enemyCritters.Remove(this);
		ObjectRegistry.arcTargets.Remove(this);
	}

	public void InitState (CritterAIState state) {
		state.SetDude(this);
	}

	/// <summary>
	/// Asking for the state already running calls ReEnter instead of Exit and Enter; otherwise the
	/// old state exits before the new one enters.
	/// </summary>
	public void SetState (CritterAIState state) {
		if (state == currentState) {
			state.ReEnter();
			return;
		}
		if (currentState != null) currentState.Exit();
		currentState = state;
		state.Enter();
	}

	public void Walk () {
		SetState(walkState);
	}

	/// <summary>
	/// The time and callback are stored before SetState, so the wait state's Enter sees them.
	/// </summary>
	public void Wait (float time, System.Action callback = null) {
		waitState.time = time;
		waitState.callback = callback;
		SetState(waitState);
	}

	public void BeginLevel () {
		// Sleepers start walking from their own wake-up sequence.
		if (skipBeginLevelStateChange || currentState == sleepingState) return;
		Walk();
	}

	void Update () {
		// Sensors are read fresh every frame, before the state acts on them.
		if (!isDead && !reachedExit && body.simulated) {
			if (isOnGround || isInWater) {
				CheckSensors(DirectionScaler);
			} else {
				ClearSensors();
			}
		}
		if (currentState != null) currentState.Update();
		// After death or exit, only the state update above still runs.
		if (isDead || reachedExit) return;

		// When the boost expires, the tap count resets too, so secret taps must keep landing
		// before each boost ends.
		if (tapSpeedScaler > 1f && Time.time > tapBoostEnd) {
			tapSpeedScaler = 1f;
			tapCount = 0;
		}

		if (isRolling) {
			// Follows the physics rotation directly; DeltaAngle maps it into -180..180, so 350
			// becomes -10.
			floorAngle = Mathf.DeltaAngle(0f, xform.eulerAngles.z);
		} else {
			// Levels out to zero in water or in the air.
			float target = isOnGround && !isInWater ? groundAngle : 0f;
			float speed = isInWater ? config.waterSwimAngleSpeed : config.floorAngleSpeed;
			// Moves a Clamp01(speed * deltaTime) share of the shortest angle difference each
			// frame: from 0 toward 20 with speed 6 at 1/60 s, the share is 0.1, so it moves 2
			// degrees.
			floorAngle += Mathf.DeltaAngle(floorAngle, target) * Mathf.Clamp01(speed * Time.deltaTime);
			xform.rotation = Quaternion.Euler(0f, 0f, floorAngle + defaultAngle);
		}
	}

	void FixedUpdate () {
		if (isDead || reachedExit) return;
		// SenseGround runs first, so the platform, stuck, falling and squish checks use this
		// step's ground; the state's FixedUpdate is skipped if any of these steps killed the
		// critter.
		radius = circleCollider.radius * Mathf.Abs(xform.localScale.x);

		// Cleared while entering the ship, which stops all body-driven checks.
		if (body.simulated) {
			SenseGround();
			RidePlatform();
			ApplyMotors();
			UpdateStuck();
			UpdateFalling();
			UpdateSquish();
			CheckEnemies();
		}

		if (currentState != null && !isDead) currentState.FixedUpdate();
	}

	void LateUpdate () {
		if (currentState != null) currentState.LateUpdate();
	}

	RaycastHit2D Ray (Vector2 origin, Vector2 dir, float length) {
		return Physics2D.Raycast(origin, dir, length, sensorMask);
	}

	/// <summary>
	/// Casts three rays down, at -offset, 0 and +offset, and sums their normals. The centre hit
	/// supplies the collider and distance when it hits; otherwise the first hit from left to right
	/// supplies them.
	/// </summary>
	void SenseGround () {
		Vector2 p = xform.position + config.groundPosOffset;
		float length = radius + config.groundDistance;
		Vector2 normal = Vector2.zero;
		groundCollider = null;
		for (int i = -1; i <= 1; i++) {
			RaycastHit2D hit = Ray(p + new Vector2(i * config.groundSensorXoffset, 0f), Vector2.down, length);
			if (hit.collider == null) continue;
			normal += hit.normal;
			if (groundCollider == null || i == 0) {
				groundCollider = hit.collider;
				groundDistance = p.y - hit.point.y;
			}
		}
		isOnGround = groundCollider != null;
		if (!isOnGround) return;

		normal = normal.normalized;
		// Angle from the summed normal: (0, 1) gives 0, and (-0.5, 0.866) gives -atan2(-0.5,
		// 0.866) = 30 degrees.
		float angle = -Mathf.Atan2(normal.x, normal.y) * Mathf.Rad2Deg;
		if (normal.y >= config.floorAngleYThreshold) {
			groundAngle = angle;
		} else if (Mathf.Abs(angle) > config.ragdollFloorAngle && currentState == walkState) {
			ragdollState.GoRagdoll();
		}
	}

	public void ClearSensors () {
		bumpSensor = dropoffSensor = hopSensor = steepSlopeSensor = false;
		dropoffSensorCount = steepSlopeSensorCount = 0;
	}

	public void CheckSensors (float dirScaler) {
		Vector2 p = xform.position;
		Vector2 ahead = new Vector2(dirScaler, 0f);

		bumpSensor = false;
		for (int i = 0; i < config.numWallChecks; i++) {
			// The first wall ray starts wallCheckYOffset above the feet (centre minus radius), and
			// each next one is wallCheckYInterval higher.
			Vector2 origin = p + new Vector2(0f, config.wallCheckYOffset + i * config.wallCheckYInterval - radius);
			RaycastHit2D wall = Ray(origin, ahead, radius + config.wallDistance);
			// Hits whose normal points up at least steepSlopeThreshold count as slopes, not walls.
			if (wall.collider != null && wall.normal.y < config.steepSlopeThreshold) bumpSensor = true;
		}

		// Both edge rays must miss, so the critter walks over thin cracks between split pieces.
		float platformOffset = movingPlatform != null ? config.edgeCheckPlatformOffset : 0f;
		RaycastHit2D near = EdgeRay(p, dirScaler * (radius + config.edgeCheckOffset + platformOffset), config.edgeDistance);
		RaycastHit2D far = EdgeRay(p, dirScaler * (radius + config.edgeFarCheckOffset + platformOffset), config.farEdgeDistance);
		Vector2 nearEnd = p + new Vector2(dirScaler * (radius + config.edgeCheckOffset), -radius);
		// A drop into water does not count as a drop-off.
		dropoffSensor = near.collider == null && far.collider == null && !AreaManager.Instance.IsPointInsideWater(nearEnd);
		// Only the near edge ray judges steepness.
		steepSlopeSensor = near.collider != null && near.normal.y < config.steepSlopeThreshold;
		dropoffSensorCount = dropoffSensor ? dropoffSensorCount + 1 : 0;
		steepSlopeSensorCount = steepSlopeSensor ? steepSlopeSensorCount + 1 : 0;

		// A diagonal ray toward the feet finds low steps facing the critter.
		RaycastHit2D step = Ray(p, new Vector2(dirScaler, -1f).normalized, radius * 1.4142f + config.hopSensorDistance);
		// radius * 1.4142 is radius times the square root of two. The hit normal must point back
		// at the critter: facing right, its x must be at most -hopSensorNormalMinX.
		hopSensor = isOnGround && !bumpSensor && step.collider != null && -step.normal.x * dirScaler >= config.hopSensorNormalMinX;
	}

	RaycastHit2D EdgeRay (Vector2 p, float offsetX, float distance) {
		// Starts edgeCheckYOffset above the centre and reaches radius + distance down.
		return Ray(new Vector2(p.x + offsetX, p.y + config.edgeCheckYOffset), Vector2.down, radius + distance);
	}

	public bool IsPathClear () {
		return !bumpSensor && !steepSlopeSensor;
	}

	/// <summary>
	/// Resets gapHeightDelta first, so a failed check leaves no stale lift for GapHop.
	/// </summary>
	public bool CanHopGap () {
		gapHeightDelta = 0f;
		// The landing ray starts gapHopDistance ahead and radius above the centre, and its length
		// of 2r + gapHopDistance reaches gapHopDistance below the feet.
		Vector2 origin = (Vector2)xform.position + new Vector2(DirectionScaler * config.gapHopDistance, radius);
		float length = radius * 2f + config.gapHopDistance;
		RaycastHit2D landing = Ray(origin, Vector2.down, length);
		if (landing.collider == null) return false;
		if (!WalkableAreaSensor.TestRayAreaWalkable(origin, Vector2.down, length, sensorMask, config.gapHopSafeAreaSize, false)) return false;
		// The rise of the centre if the critter stood on the landing: with radius 0.5 and centre
		// at 0, ground at -0.5 gives 0, and ground at 0 gives 0.5.
		gapHeightDelta = landing.point.y + radius - xform.position.y;
		return true;
	}

	public bool CanDoCannonBall () {
		// Samples a point just past the body front and waterHopJumpHeight below the centre.
		Vector3 below = xform.position + new Vector3(DirectionScaler * (radius + config.waterHopCheckDistance), -config.waterHopJumpHeight, 0f);
		return AreaManager.Instance.IsPointInsideWater(below);
	}

	/// <summary>
	/// Looks up the first escher platform built on the ground's root mesh; because of the
	/// short-circuit, TransferDude runs only after CheckBridge succeeds.
	/// </summary>
	public bool CrossEscherBridge () {
		SplittableMesh mesh = groundCollider != null ? groundCollider.GetComponent<SplittableMesh>() : null;
		if (mesh == null) return false;
		SplittableMesh root = mesh.rootSplittableMesh != null ? mesh.rootSplittableMesh : mesh;
		for (int i = 0; i < ObjectRegistry.escherPlatforms.Count; i++) {
			EscherPlatform platform = ObjectRegistry.escherPlatforms[i];
			if (platform.splittableMesh == root) return platform.CheckBridge(this) && platform.TransferDude(this);
		}
		return false;
	}

	void RidePlatform () {
		MovingPlatform platform = null;
		SplittableMesh mesh = isOnGround ? groundCollider.GetComponent<SplittableMesh>() : null;
		// Pieces of a split mesh share the root's moving platform.
		if (mesh != null) platform = (mesh.rootSplittableMesh != null ? mesh.rootSplittableMesh : mesh).movingPlatform;
		// Registration moves only when the platform under the critter changes.
		if (platform != movingPlatform) {
			if (movingPlatform != null) movingPlatform.RemoveDude(this);
			if (platform != null) platform.AddDude(this);
			movingPlatform = platform;
		}
		// Adds the platform's movement for this step straight to the body position.
		if (movingPlatform != null) body.position += (Vector2)movingPlatform.deltaPosition;
	}

	void ApplyMotors () {
		// Only x velocity is replaced, so gravity and jumps keep their vertical speed.
		if (leftMotor == rightMotor) return;
		// For example, maxSpeed 1 with a tap boost of 2 and power 0.5 gives a speed of 1.
		float speed = maxSpeed * customSpeedScaler * overlapSpeedScaler * tapSpeedScaler;
		if (needsPower) speed *= isPowered ? powerLevel : 0f;
		if (squish > config.squishStopThreshold) speed = 0f;
		Vector2 v = body.velocity;
		v.x = rightMotor ? speed : -speed;
		body.velocity = v;
	}

	void UpdateStuck () {
		if (leftMotor == rightMotor) {
			isStuck = false;
			stuckTimer = 0f;
			recentCount = 0;
			return;
		}
		// Movement since the oldest of the last five steps.
		Vector2 p = body.position;
		bool full = recentCount == recentPositions.Length;
		// Until five positions are stored, movement reads as infinite, so the first five driven
		// steps can never count as stuck.
		float moved = full ? Vector2.Distance(p, recentPositions[recentIndex]) : float.MaxValue;
		recentPositions[recentIndex] = p;
		recentIndex = (recentIndex + 1) % recentPositions.Length;
		if (!full) recentCount++;
		// Time.deltaTime here is the fixed step; isStuck needs stuckWaitTime of steps that each
		// moved at most stuckThreshold over five steps.
		stuckTimer = moved <= config.stuckThreshold ? stuckTimer + Time.deltaTime : 0f;
		isStuck = stuckTimer >= config.stuckWaitTime;
	}

	void UpdateFalling () {
		// Fall tracking only runs in states that move the body under physics.
		bool moving = currentState == walkState || currentState == fallState || currentState == jumpState || currentState == gapHopState;
		if (!moving || isOnGround || isInWater) {
			freefallTimer = 0f;
			return;
		}
		if (currentState == walkState && body.velocity.y < -config.fallVelocity) SetState(fallState);
		// A separate timer for fast falls; it restarts whenever the downward speed drops below
		// freefallVelocity.
		freefallTimer = body.velocity.y < -config.freefallVelocity ? freefallTimer + Time.deltaTime : 0f;
		if (freefallTimer > config.freefallTime) {
			freefallTimer = 0f;
			ragdollState.GoRagdoll();
		}
	}

	void UpdateSquish () {
		// Room between floor and ceiling as a share of the body height.
		float target = 0f;
		if (isOnGround) {
			// -Vector2.down is up; only a ceiling within one radius above the centre counts.
			RaycastHit2D ceiling = Ray(xform.position, -Vector2.down, radius);
			// Squish is one minus the floor-to-ceiling room divided by the body height: radius 0.5
			// and room 0.8 give 0.2.
			if (ceiling.collider != null) target = Mathf.Clamp01(1f - (ceiling.point.y - xform.position.y + groundDistance) / (radius * 2f));
		}
		// Smoothing lets brief pinches pass without a squish death.
		squish = Mathf.SmoothDamp(squish, target, ref squishVelocity, config.squishSmoothTime);
		if (squish > config.squishDeathThreshold) {
			Die(DeathType.Squished);
			return;
		}

		// A critter buried in terrain for longer than inTerrainDeathTime dies.
		insideTimer = config.dieIfInsideCollider && circleCollider.enabled && IsInsideCollider ? insideTimer + Time.deltaTime : 0f;
		if (insideTimer > inTerrainDeathTime) Die(DeathType.InTerrain);
	}

	void CheckEnemies () {
		// Contact kills and attacks happen only while walking.
		if (currentState != walkState) return;
		if (isEnemy) {
			for (int i = 0; i < ObjectRegistry.friendlyCritters.Count; i++) {
				WalkyDude prey = ObjectRegistry.friendlyCritters[i];
				// A single step can kill several friendly critters; Die ignores repeat calls.
				if (prey.isDead || !prey.enabled || Vector2.Distance(prey.xform.position, xform.position) > config.enemyChompRadius) continue;
				// The chomp animation plays only if the skeleton has one.
				if (brent.HasAnimation("chomp")) playAnimState.PlayAnim("chomp", walkState);
				this.SFXTrigger(soundConfig.chompHit);
				prey.Die(DeathType.Enemy);
			}
		} else if (killsEnemies) {
			for (int i = 0; i < ObjectRegistry.enemyCritters.Count; i++) {
				WalkyDude enemy = ObjectRegistry.enemyCritters[i];
				if (!enemy.isDead && enemy.enabled && Vector2.Distance(enemy.xform.position, xform.position) <= config.enemyKillRadius) attackState.Attack(enemy);
			}
		}
	}

	public void Jump (float dirScaler) {
		// Velocity is cleared first, so each jump follows the same arc whatever the prior motion.
		body.velocity = Vector2.zero;
		body.AddForce(new Vector2(config.jumpForce.x * dirScaler, config.jumpForce.y), config.jumpForceMode);
	}

	public void Hop (float dirScaler) {
		// Vertical speed is replaced, so repeated hops while the sensor still fires do not stack.
		Vector2 v = body.velocity;
		v.y = 0f;
		body.velocity = v;
		body.AddForce(new Vector2(config.hopForce.x * dirScaler, config.hopForce.y), config.hopForceMode);
	}

	/// <summary>
	/// Relies on gapHeightDelta from the latest CanHopGap, so higher landings get a stronger upward
	/// impulse.
	/// </summary>
	public void GapHop (float dirScaler) {
		body.velocity = Vector2.zero;
		Vector2 force = new Vector2(config.gapHopForce.x * dirScaler, config.gapHopForce.y + gapHeightDelta * config.gapHopHeightBoost);
		body.AddForce(force, ForceMode2D.Impulse);
	}

	public void FlipDirection () {
		SetDirection(direction == Direction.Left ? Direction.Right : Direction.Left);
	}

	public void SetDirection (Direction dir) {
		direction = dir;
		// The skeleton can be null before Spine builds it; direction is still stored, and Start
		// applies it again.
		if (brent.skeleton != null) brent.skeleton.FlipX = dir == Direction.Left;
	}

	public void SetFloorAngle (float degrees) {
		// Normalised into -180..180.
		floorAngle = Mathf.DeltaAngle(0f, degrees);
	}

	public void EscherScaleTransfer (float scaleDelta, float duration, GoEaseType ease) {
		// Multiplies the current scale; radius follows on the next physics step.
		xform.TweenLocalScaleVec(xform.localScale * scaleDelta, duration, ease);
	}

	public void PlayIdleAnim () {
		brent.PlayAnimation(isInWater ? swimAnimName : "idle");
	}

	public void LandSFX () {
		this.SFXTrigger(soundConfig.land);
	}

	/// <summary>
	/// force skips the check that the critter is still inside another water area (particle water
	/// has no area).
	/// </summary>
	public void SetInWater (bool inWater, bool force = false) {
		// Leaving is ignored while the centre is still inside some water area, unless force is
		// set.
		if (!inWater && !force && AreaManager.Instance.IsPointInsideWater(xform.position)) return;
		// Drag, material and sort order change only on a real transition.
		if (isInWater == inWater) return;
		isInWater = inWater;
		body.drag = inWater ? config.waterLinearDrag : config.linearDrag;
		// A rolling critter keeps its current material.
		if (!isRolling) circleCollider.sharedMaterial = inWater ? config.waterPhysicsMaterial : config.normalPhysicsMaterial;
		meshRenderer.sortingOrder = inWater ? config.waterSortOrder : defaultSortingOrder;
		if (currentState == walkState) walkState.RefreshAnimation();
	}

	/// <summary>
	/// tint applies the layer's tint colour to the skeleton.
	/// </summary>
	public void SetBackgroundLayer (BackgroundLayer layer, bool tint) {
		// layer is dereferenced below, so it must not be null.
		if (backgroundLayer != null) backgroundLayer.critters.Remove(this);
		backgroundLayer = layer;
		backgroundLayerIndex = layer.layerIndex;
		layer.critters.Add(this);
		UpdateSensorMask();
		for (int i = 0; i < 32; i++) {
			// The lowest bit set in critterLayer becomes the object layer: a mask of 8 gives layer
			// 3; an empty mask leaves the layer unchanged.
			if ((layer.critterLayer.value & (1 << i)) != 0) {
				gameObject.layer = i;
				break;
			}
		}
		if (tint) brent.Color = layer.tintColor;
	}

	public void SetPowered (bool val) {
		isPowered = val;
	}

	/// <summary>
	/// Called every frame while an arc touches; critters that need power take the arc as power.
	/// </summary>
	public void SetElectrocuted (bool val) {
		// Powered critters return here before the death check, so a dead robot still passes the
		// arc to its power.
		if (needsPower) {
			PoweredCritter robot = GetComponent<PoweredCritter>();
			if (robot != null) robot.SetPower(val);
			return;
		}
		if (isDead) return;
		// Entering and leaving each happen once, however many frames the arc touches.
		if (val && currentState != electrocutedState) {
			SetState(electrocutedState);
		} else if (!val && currentState == electrocutedState) {
			Walk();
		}
	}

	public void GetTapped () {
		// Each tap restarts the boost window.
		tapSpeedScaler = tapSpeedBoost;
		tapBoostEnd = Time.time + tapBoostTime;
		// With secretTapCount 5, the fifth tap inside the boost chain starts the secret state and
		// resets the count.
		if (!cancelEaster && ++tapCount >= secretTapCount) {
			tapCount = 0;
			secretState.ActivateSecret();
		}
	}

	/// <summary>
	/// Once only. The current state is dropped without Exit (the electrocuted state still touches
	/// its sound after calling this).
	/// </summary>
	public void Die (DeathType type, float force = 1f) {
		if (isDead || reachedExit) return;
		isDead = true;
		currentState = null;
		leftMotor = rightMotor = false;
		isOnGround = false;
		// Stops Spine events from the death animation reaching the critter.
		spineEvents.ignoreEvents = true;

		// Without the collider and constraints, the body falls through the level and spins freely.
		circleCollider.enabled = false;
		body.constraints = RigidbodyConstraints2D.None;
		body.gravityScale = config.deathGravityScale;
		// Random sideways speed up to half the launch speed, plus a full upward launch, both
		// scaled by force.
		body.velocity = new Vector2(Random.Range(-0.5f, 0.5f), 1f) * config.deathVelocity * force;
		// Spins spread over the two seconds the camera holds on the death.
		body.angularVelocity = MathUtil.RandomSign() * (config.deathNumBaseSpins + Random.value * config.deathNumRandomSpins) * 180f;
		xform.TweenLocalZPosition(config.deathPosZ, config.deathScaleTween.duration, config.deathScaleTween.easeType);
		gameObject.AddComponent<Flasher>().SetData(config.deathColor, brent, config.deathFlashInterval, config.deathFlashHold);
		this.SFXTrigger(soundConfig.die);

		// Enemy deaths skip the level's bookkeeping.
		if (isEnemy) return;
		AnalyticsTracker.OnFriendlyCritterDeath(type);
		GameController.instance.numCrittersDead++;
		if (restartLevelOnDeath) GameController.instance.CritterDied(this);
	}

	/// <summary>
	/// Called every frame while inside the exit; only the first call counts.
	/// </summary>
	public void ReachExit (CritterExitArea exit) {
		if (reachedExit || isDead || !canEnterShip) return;
		reachedExit = true;
		StartCoroutine(EnterShipSequence(exit));
	}

	IEnumerator EnterShipSequence (CritterExitArea exit) {
		Spaceship ship = exit.spaceship;
		playAnimState.PlayAnim("jump", null);
		// Turning off simulation makes FixedUpdate skip all body work during the tween.
		body.simulated = false;
		meshRenderer.sortingOrder = config.enterShipSortOrder;
		xform.TweenPosition(ship.critterQuarters.position, enterShipTime, GoEaseType.SineIn);
		yield return new WaitForSeconds(enterShipTime);

		// The critter leaves the registries before it is replaced by the ship's display copy; the
		// object is only deactivated, not destroyed.
		Unregister();
		if (shippyDudePrefab != null) {
			GameObject shippy = Instantiate(shippyDudePrefab, ship.critterQuarters.position, Quaternion.identity);
			shippy.transform.parent = ship.critterQuartersContainer;
			ship.AddShippyDude(shippy.GetComponent<ShippyDude>());
		}
		GameController.instance.CritterWentHome(this, exit);
		gameObject.SetActive(false);
	}
}
