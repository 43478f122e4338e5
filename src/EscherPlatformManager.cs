/*
 * Keeps escher platform floor segments in step with split events. On each split it cuts every
 * segment crossed by the split line into two new pieces and stores what it removed and created,
 * and on unsplit it undoes the most recent record. The records form a stack, so unsplits are
 * matched to splits in reverse order. Shift events reposition all platforms, and each frame bridge
 * links are rebuilt and the ship is opened to escher-jumping critters once only they remain away
 * from home.
 */
using System.Collections.Generic;
using UnityEngine;


public class EscherPlatformManager : MonoBehaviour
{
    /// <summary>
    /// Undo record for one split: the original segments taken out and the halves created to replace
    /// them.
    /// </summary>
    class EscherSplitData
    {
        public List<EscherPlatform.PlatformSegment> splitSegments = new List<EscherPlatform.PlatformSegment>();
        public List<EscherPlatform.PlatformSegment> createdSegments = new List<EscherPlatform.PlatformSegment>();
    }


    /// <summary>
    /// Set in Awake and cleared in OnDestroy only if it still points at this object.
    /// </summary>
    public static EscherPlatformManager instance;
    /// <summary>
    /// Counted once in Start from the critters registered then; critters added later are not
    /// counted.
    /// </summary>
    int numEscherCritters;


    public float distThresholdNear = 0.1f; // how close floor snapping on the z axis
    public float distThresholdFar = 0.05f; // how flat the floor must be
    public float distThresholdLength = 100f; // how far to search for a floor to snap to

    public float distThresholdMinLength = 10f; // abitrary constant to specify minimum snapping to a floor


    public float edgePadding = 0.3f;
    
    public float minScaleDiff = 0.25f;
    public float maxScaleDiff = 4f;


    public bool DEBUG_LOG = true;


    /// <summary>
    /// Used as a stack: OnSplit pushes one record per split and OnUnsplit removes the last one.
    /// </summary>
    List<EscherSplitData> splitDataList = new List<EscherSplitData>(3);



    void Awake()
    {
        instance = this;

        // Overrides whatever value was set in the inspector.
        DEBUG_LOG = false;
    }


    void Start()
    {
        foreach (WalkyDude critter in ObjectRegistry.friendlyCritters)
        {
            if (critter.canEscherJump)
            {
                numEscherCritters++;
            }
        }
    }


    void OnDestroy()
    {
        if (instance == this)
        {
            instance = null; 
        }
    }



    /// <summary>
    /// Uses GameController.instance, so it must exist when this component is enabled; OnDisable
    /// removes the same three handlers.
    /// </summary>
    void OnEnable()
    {
        GameController.instance.splitManager.OnPerformSplit += OnSplit;
        GameController.instance.splitManager.OnUnSplit += OnUnsplit;

        GameController.instance.splitManager.OnShift += OnShift;
    }


    void OnDisable()
    {
        GameController.instance.splitManager.OnPerformSplit -= OnSplit;
        GameController.instance.splitManager.OnUnSplit -= OnUnsplit;

        GameController.instance.splitManager.OnShift -= OnShift;
    }



    void OnSplit(SplitData data)
    {
        EscherSplitData splitData = new EscherSplitData();

        // for each segment that intersects at the split's z layer, save it, create a new split segment, next, replace with two other segments
        foreach (EscherPlatform platform in ObjectRegistry.escherPlatforms)
        {
            int count = platform.floorSegments.Count;
            for (int i = 0; i < count; i++)
            {
                EscherPlatform.PlatformSegment segment = platform.floorSegments[i];
                // Each segment is treated as lying at its start point's z layer.
                float segmentZ = segment.start.z;

                LineSegment line = data.GetLineAtZ(segmentZ);

                Vector2 point = Vector2.zero;
                // The test uses x and y only, and point receives the crossing.
                if (Util.IntersectLineSegmentsV2Double(segment.start, segment.end, line.start, line.end, ref point))
                {
                    splitData.splitSegments.Add(segment);

                    // Stepping i and count back after the removal stops the segment that moved
                    // into slot i from being skipped.
                    platform.floorSegments.RemoveAt(i);
                    i--;
                    count--;

                    Vector3 worldPoint = new Vector3(point.x, point.y, segmentZ);
                    // Example: a segment from (0,0) to (10,0) crossed at (4,0) becomes (0,0)-(4,0)
                    // and (4,0)-(10,0) at the same z.
                    EscherPlatform.PlatformSegment segment1 = platform.CreateSegment(segment.start, worldPoint);
                    EscherPlatform.PlatformSegment segment2 = platform.CreateSegment(worldPoint, segment.end);
                    splitData.createdSegments.Add(segment1);
                    splitData.createdSegments.Add(segment2);
                }
            }
        }


        // A record is pushed even when nothing was cut, so every unsplit still pops the record of
        // its own split.
        splitDataList.Add(splitData);
    }


    void OnUnsplit(SplitData data)
    {
        // With no stored records the unsplit does nothing.
        if (splitDataList.Count > 0)
        {
            EscherSplitData splitData = splitDataList[splitDataList.Count - 1];

            // first, destroy the segments created
            foreach (EscherPlatform.PlatformSegment segment in splitData.createdSegments)
            {
                segment.owner.floorSegments.Remove(segment);
                Destroy(segment.worldObject.gameObject);
            }

            // next, bring back the previous segments 
            foreach (EscherPlatform.PlatformSegment segment in splitData.splitSegments)
            {
                // Originals are appended to the end of the list, so segment order may differ from
                // before the split.
                segment.owner.floorSegments.Add(segment);
            }

            splitDataList.Remove(splitData);
        }
    }

    void OnShift(SplitData data, bool side, Vector2 offset)
    {
        foreach (var platform in ObjectRegistry.escherPlatforms)
        {
            platform.UpdatePositions();
        }
    }


    void Update()
    {
        // Example: 5 critters, 2 home and 3 escher critters gives 3 == 3, so those critters may
        // enter the ship.
        if (GameController.instance.numCritters - GameController.instance.numCrittersHome == numEscherCritters)
        {
            for (int i = 0; i < ObjectRegistry.friendlyCritters.Count; i++)
            {
                WalkyDude critter = ObjectRegistry.friendlyCritters[i];
                if (critter.canEscherJump)
                {
                    critter.canEnterShip = true;
                }
            }
        }
    }


    void LateUpdate()
    {
        // Every platform's links are cleared before any are rebuilt.
        foreach (var platform in ObjectRegistry.escherPlatforms)
        {
            platform.ClearBridgeLinks();
        }

        foreach (var platform in ObjectRegistry.escherPlatforms)
        {
            platform.UpdateBridgeLinks();
        }
    }
}
