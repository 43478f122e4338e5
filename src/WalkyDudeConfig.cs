/*
 * Holds inspector-tuned constants for critter movement sensing, hopping, water, squishing,
 * freefall and death in a single component. It contains only data, and several tooltips state how
 * a value is meant to be compared. The comments below trace what a few defaults amount to.
 */
using System.Linq;
using UnityEngine;
using System.Diagnostics.CodeAnalysis;



public class WalkyDudeConfig : MonoBehaviour
{
	public LayerMask layerMask;
	public float radius = 5.0f;
	public float groundDistance = 2.0f;
	public float wallDistance = 5.0f;
	public float extraWallDistance = 1.0f;
    [Tooltip("how far away the 'long check' distance is. they won't turn around if they sense a long wall, but they know about it.")]
    public float wallLongDistance = 5.0f;
    public float wallCheckYInterval = 3.0f;
	public float wallCheckYOffset = 3.0f;
	public int numWallChecks = 3;
	public float edgeCheckOffset = 0.5f;
	public float edgeFarCheckOffset = 0.7f;
	public float edgeDistance = 1.0f;
	public float farEdgeDistance = 1.1f;
	[Tooltip("When riding on a moving platform, critters will extend their edge checking by this much.")]
	public float edgeCheckPlatformOffset = 0.3f;
	public float edgeCheckYOffset;
	public float hopSensorDistance = 0.3f;
	[Tooltip("If the hop sensors hits something, the normal must have an X of at least this to be valid. prevents hopping.")]
	public float hopSensorNormalMinX = 0.4f;
	public int edgeSensorFrameThreshold = 6;
	public float edgeJumpThreshold = -0.1f;
	[Tooltip("this much movement over the past 5 frames means we're STUCK")]
	public float stuckThreshold = 0.01f;
	public float stuckWaitTime = 0.2f;
	[Tooltip("The Y component of the surface normal must be at LEAST this value to be considered a safe slope. otherwise it's too steep and the critter should turn around.")]
	public float steepSlopeThreshold = 0.74f;
	public int steepSlopeSensorFrameThreshold = 3;
	public Vector2 jumpForce = new Vector2(1.0f, 1.0f);
	public Vector2 hopForce = new Vector2(0.0f, 1.0f);
    [Tooltip("when a critter lands, this will determine a normalized 'impact' value, where this value is a 100% impact.")]
    public float maxLandingImpactForce = 20.0f;
    [Tooltip("how much to increase the animation timeScale by, multiplied by (landing force / max landing force)")]
    public float landingImpactAnimScaler = 0.5f;
	/// <summary>
	/// ForceMode2D.Force spreads the vector over time, while Impulse applies it at once, so the
	/// same jumpForce gives very different jumps depending on this setting.
	/// </summary>
	public ForceMode2D jumpForceMode;
	public ForceMode2D hopForceMode;
	public float deathVelocity = 4.0f;
	public float deathPosZ = -9.0f;
	public float deathGravityScale = 1.0f;
	public Color deathColor = Color.red;
	public float deathFlashInterval = 0.2f;
	public float deathFlashHold = 0.1f;
	public float deathNumBaseSpins = 10.0f;
	public float deathNumRandomSpins = 10.0f;
	public SuperSimpleTweenSettings deathScaleTween;
	public float enemyKillRadius = 0.5f;
	public float enemyChompRadius = 0.5f;
	public float floorAngleSpeed = 10.0f;
	public float floorAngleYThreshold = 0.7f;
	public PhysicsMaterial2D waterPhysicsMaterial;
	public PhysicsMaterial2D normalPhysicsMaterial;
	public PhysicsMaterial2D ragdollPhysicsMaterial;
	public float waterSwimAngleSpeed = 10.0f;
	public float linearDrag = 1.0f;
	[Tooltip("The rendering sort order when a critter enters the water.")]
	public int waterSortOrder = -1;
	public float waterLinearDrag = 5.0f;
	[Tooltip("Ground sensor does three checks, left center and right. this X offset is how far off the left and right checks are.")]
	public float groundSensorXoffset = 0.15f;
	public Vector3 groundPosOffset = Vector3.zero;
	public bool dieIfInsideCollider = true;
	public float squishSmoothTime = 0.2f;
	[Tooltip("Squishing beyond this will kill the critter.")]
	public float squishDeathThreshold = 0.7f;
	[Tooltip("Squishing beyond this will make the critter pause.")]
	public float squishStopThreshold = 0.7f;
	[Tooltip("when a critter hops over a gap that's higher or lower than the platform they're on, their hop force will have that delta Y added to the force, scaled by this.")]
	public float gapHopHeightBoost = 1.0f;
	public float gapHopDistance;
	public Vector2 gapHopForce;
	[Tooltip("How big does the area on the other size of the gap need to be for the critter to consider hopping there.")]
	public float gapHopSafeAreaSize = 0.2f;
	public float waterHopCheckDistance = 0.7f;
	[Tooltip("How far below the edge the critter will jump from to enter the water.")]
	public float waterHopJumpHeight = 1.0f;
	public int enterShipSortOrder = -1;
	public int prisonSortOrder = -1;
	[Tooltip("Once the Y component of the velocity is higher than this, the critter is considered falling and will enter the fall state.")]
	public float fallVelocity = 1.0f;
	public float fallAnimSpeed = 3.0f;
	[Tooltip("The ideal distance between critters.")]
	public float overlapDistance = 1.0f;
	public float overlapSlowdown = 0.85f;
	[Tooltip("How many seconds until the critter dies from electrocution.")]
	public float electrocutionTime = 2.0f;
	[Tooltip("How long does the critter need to be in freefall until they start to ragdoll")]
	public float freefallTime = 1.0f;
	[Tooltip("Minimum Y velocity for critter to go into freefall")]
	public float freefallVelocity = 10.0f;
	/// <summary>
	/// The tooltip compares this with squared velocity, so the default 2.0 corresponds to a speed
	/// of about 1.41.
	/// </summary>
	[Tooltip("When squared velocity is this value or lower critter will recover from freefall ragdoll.")]
	public float freefallRecoveryVelocity = 2.0f;
	[Tooltip("Minimum time spent in freefall state")]
	public float freefallMinimumTime = 1.0f;
	[Tooltip("What angle will critters go into a ragdoll/freefall state")]
	public float ragdollFloorAngle = 45.0f;
	public float ragdollRecoveryAngle = 45.0f;
	[Tooltip("When in sleep state, other friendly critters must be at least this close to wake them up.")]
	public float wakeupDistance = 0.5f;
	public Vector3 jumpForceAngle;
    public LayerMask backgroundLayerMask;
    public LayerMask backgroundLayerTwoMask;
}
