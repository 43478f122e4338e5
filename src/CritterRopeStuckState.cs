/*
 * Holds a critter on a sticky rope segment; rope and ropeSegment must be set before Enter. Enter
 * records the attach angles and removes gravity. Each physics step, FixedUpdate pulls critter and
 * segment halfway together, or teleports the critter back to its last spot outside terrain and
 * detaches it. Update turns the critter with the segment, and LateUpdate detaches it after three
 * late frames in a row too far away, unless the split layout was unsplitting within the last 0.3
 * s. Stored positions are kept unsplit.
 */
using UnityEngine;

public class CritterRopeStuckState : CritterAIState
{
	public StickyRope rope;
	public Rope.RopeSegment ropeSegment;

    public Vector2 segmentOffset;
    public float dudeAttachRotation;
    public float segmentAttachAngle;

	private static RaycastHit2D[] results = new RaycastHit2D[1];
    /// <summary>
    /// -1 means no unsplit has been seen yet.
    /// </summary>
    float lastUnsplitTime = -1;
    bool insideTerrain = false;
    int detachCounter = 0;
    Vector3 lastGoodPosition;
    FastValueList<Vector3> lastKnownPositions = new FastValueList<Vector3>(3);

    public override void Enter()
    {
        dude.brent.PlayAnimation(dude.stuckInRopeAnim, loop: false);

        dude.leftMotor = false;
        dude.rightMotor = false;
        dude.body.velocity = Vector2.zero;

        dude.meshRenderer.sortingOrder = config.prisonSortOrder;



        segmentOffset = ropeSegment.position - (Vector2)dude.xform.position;
        dudeAttachRotation = dude.xform.localEulerAngles.z;
        segmentAttachAngle = ropeSegment.Angle * Mathf.Rad2Deg;

        dude.body.gravityScale = 0;
        dude.body.sharedMaterial = dude.config.waterPhysicsMaterial;
        insideTerrain = false;
        lastGoodPosition = GameController.instance.splitManager.GetUnsplitPosition(dude.xform.position);
    }

    public override void Exit()
    {
        dude.defaultAngle = 0;
        // Gravity goes back to a fixed scale of 2 along with the normal material and sort order.
        dude.body.gravityScale = 2;
        dude.body.sharedMaterial = dude.config.normalPhysicsMaterial;
        dude.meshRenderer.sortingOrder = dude.defaultSortingOrder;

    }

    public override void Update()
    {
        if (GameController.instance.splitManager.animator.isUnsplitting)
        {
            lastUnsplitTime = Time.time;
        }

        // The critter turns as much as the segment has turned: attach rotation 30, segment
        // attached at 10 and now at 25, DeltaAngle(25, 10) is -15, so defaultAngle is 45.
        dude.defaultAngle = dudeAttachRotation - Mathf.DeltaAngle(ropeSegment.Angle * Mathf.Rad2Deg, segmentAttachAngle);
		
    }

    public override void LateUpdate()
    {
        // Too far means more than 1.25 radii from the segment.
        if (Vector2.Distance(dude.xform.position, ropeSegment.position) > dude.radius * 1.25f)
        {

            detachCounter++;

            // detachCounter resets whenever the critter is close, so this needs three far frames
            // in a row.
            if (detachCounter >= 3)
            {
                // we may have missed the rope position when it splits and wants to rotate critter
                // this is on the late update so check if rope unsplit recently
                float dtUnsplit = Time.time - lastUnsplitTime;
                if (dtUnsplit>0.3f)
                  rope.DetachCritter(dude);
            }
        }
        else
        {
            detachCounter = 0;
        }
    }

    /// <summary>
    /// Transform, MovePosition and body.position are all set so the transform and the rigidbody
    /// agree at once before the detach.
    /// </summary>
    void TeleportOutOfTerrain(Vector3 pos)
    {
        Vector3 goodPos = pos;
        dude.xform.position = goodPos;
        dude.body.MovePosition(goodPos);
        dude.body.position = goodPos;
        rope.DetachCritter(dude);
    }
	
	public override void FixedUpdate () {

        // Keeps a window of at most three recent unsplit positions, dropping the oldest.
        if(lastKnownPositions.length >= 3)
        {
            lastKnownPositions.RemoveAt(0);
        }


        Vector3 arrivalPosition = dude.xform.position;
        lastKnownPositions.Add(GameController.instance.splitManager.GetUnsplitPosition(arrivalPosition));

        Vector2 RBposition = dude.xform.position;

        Vector2 RopePosition = (Vector2) ropeSegment.Position;
        Vector2 distance = RopePosition - RBposition;

        if (!dude.IsInsideCollider)
        {
            lastGoodPosition = GameController.instance.splitManager.GetUnsplitPosition(arrivalPosition);
        }
        else
        {
            // lastGoodPosition is unsplit, so it is mapped into the current split layout before
            // teleporting.
            TeleportOutOfTerrain(GameController.instance.splitManager.GetSplitPosition(lastGoodPosition));
            return;
        }

        // Both move halfway: critter at (0,0), segment at (2,0) gives the critter a target of
        // (1,0) and the segment (1,0).
        Vector2 newPosition = RBposition + distance * .5f;
        dude.body.MovePosition(newPosition);
        ropeSegment.position -= distance * .5f;
    }
}
