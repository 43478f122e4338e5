/*
 * Connects electric arcs from this object, or from the nearest powered segment of its wire, to
 * registered arc targets within range. It breaks them once targets move beyond a slightly larger
 * exit range. Each Update first scans ObjectRegistry.arcTargets for new targets, then rechecks the
 * connected ones; each connection is a TargetInfo kept both in a list and in a dictionary keyed by
 * target. Entering powers receivers and electrocutes critters, and updates repeat that every
 * frame. Leaving undoes it and also clears the connections of a target that is itself an arc
 * source.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// emits arcs to arcreceivers in range.
/// </summary>
public class PowerArcSource : MonoBehaviour, IArcSource {

    public PowerWirelessConnection wirelessNode;

    public PowerArcConfig config;

    public bool debugLog = false;
    public bool allowInstaKill = true;

    [System.NonSerialized]
    public Transform xform;

    Rope rope;
    PowerWire wire;
    IArcTarget selfTarget;
    SplitManager splitManager;

    List<TargetInfo> targetsInRange = new List<TargetInfo>();
    Dictionary<IArcTarget, TargetInfo> targetInfo = new Dictionary<IArcTarget, TargetInfo>();

    /// <summary>
    /// Reused buffers so per-frame removals do not allocate.
    /// </summary>
    List<TargetInfo> removeList = new List<TargetInfo>(4);
    List<TargetInfo> targetListClone = new List<TargetInfo>(4);

    public class TargetInfo {
        public IArcTarget target;
        public Transform xform;
        public float enterTime;
        public Vector3 lastSegmentPos;
        public ElectricityArcVisuals visuals;
        public float connectionRadius;
        public WalkyDude dude;
        public IPowerReceiver powerReceiver;
        public PowerArcSource arcSource;
    }

    void Awake()
    {
        xform = transform;

        if (wirelessNode == null)
        {
            wirelessNode = GetComponent<PowerWirelessConnection>();
        }

        rope = GetComponent<Rope>();

        wire = GetComponent<PowerWire>();

        selfTarget = GetComponent<IArcTarget>();
        if (selfTarget != null)
        {
            // A null entry marks this object's own target as already connected, so AcquireTargets
            // never arcs to itself.
            targetInfo[selfTarget] = null;
        }

        splitManager = GameController.instance.splitManager;
        if (wirelessNode != null)
        {
            wirelessNode.OnPowerChanged += OnNodePowerChanged;
        }
    }

    void OnNodePowerChanged()
    {
        if (wirelessNode.hasPower == false)
        {
            // Losing power on the wireless node drops every connection at once, turning off the
            // receivers and critters this source held.
            RemoveAllTargets();
        }
    }

    void OnEnable()
    {
        ObjectRegistry.arcSources.Add(this);
    }

    void OnDisable()
    {
        ObjectRegistry.arcSources.Remove(this);
    }

    float GetArcRange(IArcTarget target)
    {
        WalkyDude dude = target as WalkyDude;

        // Critters that need power are checked first, then wireless nodes; any other target uses
        // defaultRadius.
        if (dude != null && dude.needsPower == true)
        {
            return config.roboCritterRadius;
        }

        if (target is PowerWirelessConnection)
        {
            return config.wirelessNodeRadius;
        }

        return config.defaultRadius;
    }

    float GetArcExitRange(TargetInfo target)
    {
        float radius = target.connectionRadius;

        // Padding makes the exit range larger than the entry range, so a target at the edge does
        // not connect and disconnect every frame: radius 3 with padding 0.5 drops it only past
        // 3.5.
        radius += config.disconnectPadding;

        //if dude is dead, more padding so it can get pulled away.
        if (target.dude != null && target.dude.isDead)
        {
            radius += config.deadCritterPadding;
        }

        return radius;
    }

    void Update()
    {
        AcquireTargets();
        UpdateTargets();
    }

    void AcquireTargets()
    {
        if (wirelessNode != null)
        {
            if (wirelessNode.hasPower == false)
            {
                return;
            }
        }

        // Skipping known keys means each target connects at most once, and its TargetInfo is only
        // made in OnTargetEnter.
        for (int i = 0; i < ObjectRegistry.arcTargets.Count; i++)
        {
            IArcTarget target = ObjectRegistry.arcTargets[i];
            //already connected
            if (targetInfo.ContainsKey(target) == true)
            {
                continue;
            }

            if (target.CanReceiveArc() == false)
            {
                continue;
            }

            Vector3 connectPoint;
            var worldPos = target.ArcPosition;
            // connectPoint is discarded here; only the yes or no decides entry.
            if (CanArcTo(target, worldPos, out connectPoint) == true)
            {
                OnTargetEnter(target);
            }
        }
    }

    public bool CanArcTo(IArcTarget target, Vector3 worldPos, out Vector3 fromPoint)
    {
        if (wire != null)
        {
            return CanArcFromWire(target, worldPos, out fromPoint);
        }
        else
        {
            return CanArcFromPoint(target, worldPos, out fromPoint);
        }
    }

    bool CanArcFromWire(IArcTarget target, Vector3 worldPos, out Vector3 fromPoint)
    {
        int segmentIndex = -1;
        // The rope segment nearest the target is where the arc starts, so a wire reaches targets
        // along its whole length, but only from segments the wire reports as powered.
        rope.GetClosestPoint(worldPos, out segmentIndex);

        if (wire.SegmentHasPower(segmentIndex) == false)
        {
            fromPoint = Vector2.zero;
            return false;
        }

        Rope.RopeSegment seg = rope.segments[segmentIndex];

		fromPoint = seg.position;

        //closest point relative to target, not this arc source
		float dist = Vector2.Distance(seg.position, worldPos);

		return dist <= GetArcRange(target) + GetExtraSplitDist(fromPoint, worldPos);
	}

	bool CanArcFromPoint(IArcTarget target, Vector3 worldPos, out Vector3 fromPoint)
    {
        fromPoint = xform.position;

        if (wirelessNode != null && wirelessNode.hasPower == false)
        {
            return false;
        }

        // Squared distances avoid a square root, so arcRange is squared to match.
        float dist = Vector2.SqrMagnitude(worldPos - fromPoint);

        float arcRange = GetArcRange(target) + GetExtraSplitDist(fromPoint, worldPos);

		return (dist <= arcRange * arcRange);
	}

	/// <summary>
	/// returns extra distance needed if shifting and crossing the perp line.
	/// </summary>
	float GetExtraSplitDist(Vector3 fromPt, Vector3 toPt)
    {
        // Extra reach only applies while the player is shifting with an active split, and only
        // when the two points lie within splitCheckRadius of each other.
        if (splitManager.input.IsShifting && splitManager.CurrentSplit != null)
        {
			if (Vector2.SqrMagnitude(fromPt - toPt) > config.splitCheckRadius * config.splitCheckRadius)
			{
				return 0;
			}

			SplitData split = splitManager.CurrentSplit;
			if (split.TangentWidthSqr > 0)
			{
				bool ptASide = split.GetSide(fromPt);
				bool ptBSide = split.GetSide(toPt);
				// Points on opposite sides of the split get its TangentWidth added to their reach:
				// a range of 3 with a width of 2 becomes 5.
				if (ptASide != ptBSide)
				{
					return split.TangentWidth;
				}
			}
		}
        return 0;
    }

    void UpdateTargets()
    {
        Vector3 pos = xform.position;
        for (int i = 0; i < targetsInRange.Count; i++)
        {
            TargetInfo info = targetsInRange[i];
            // A destroyed target is null only through its engine object.
            if (info.target == null || (info.target as Object) == null)
            {
                removeList.Add(info);
                continue;
            }

            int nearestSegmentIndex = -1;
            float dist;
            if (rope != null)
            {
                // With a rope, the distance is measured to the nearest point on it, which also
                // becomes the arc's anchor; otherwise it is measured to this object's position.
                info.lastSegmentPos = rope.GetClosestPoint(info.xform.position, out nearestSegmentIndex);
                dist = Vector2.Distance(info.xform.position, info.lastSegmentPos);

            }
            else
            {
                info.lastSegmentPos = pos;
                dist = Vector2.Distance(info.xform.position, pos);
            }

            if (dist > GetArcExitRange(info))
            {
				removeList.Add(info);
				continue;
			}

			// A target whose nearest wire segment has lost power is dropped even while in range.
			if (wire != null && wire.SegmentHasPower(nearestSegmentIndex) == false)
			{
				removeList.Add(info);
				continue;
			}


            OnTargetUpdate(info);

            info.visuals.SetAnchorMode(info.lastSegmentPos, info.xform.position);
        }


        // Removal happens after the loop because RemoveTarget takes entries out of targetsInRange.
        while (removeList.Count > 0)
        {
            TargetInfo info = removeList[0];
            RemoveTarget(info.target);
            removeList.RemoveAt(0);
        }
    }

    TargetInfo GetTargetInfo(IArcTarget targ, Transform xform)
    {
        TargetInfo info = new TargetInfo();
        // connectionRadius is fixed at entry, so the exit range stays the same for the life of the
        // connection.
        targetInfo[targ] = info;
        info.target = targ;
        info.enterTime = Time.time;
        info.xform = xform;
        info.connectionRadius = GetArcRange(targ);

        info.visuals = ElectricityArcVisuals.CreateArc(this.transform, true);

        return info;
    }

    void RemoveTarget(IArcTarget targ)
    {
        TargetInfo info = targetInfo[targ];
        // Exit effects run before the entry is dropped from both collections.
        OnTargetExit(info);
        info.visuals.DestroyArc();
        targetsInRange.Remove(info);
        targetInfo.Remove(targ);

    }

    void OnTargetEnter(IArcTarget targ)
    {
        if (debugLog == true)
        {
            Debug.Log("target enter " + targ, targ as Object);
        }

        MonoBehaviour mbTarg = targ as MonoBehaviour;

        TargetInfo info = GetTargetInfo(targ, targ.ArcTransform);
        info.powerReceiver = targ as IPowerReceiver;
        if (info.powerReceiver != null)
        {
            info.powerReceiver.SetPower(true);
        }

        info.dude = targ as WalkyDude;
        if (info.dude != null)
        {
            info.dude.SetElectrocuted(true);
        }

        // A target that is itself an arc source is remembered so its own connections can be
        // cleared on exit, which can cascade along a chain of sources.
        info.arcSource = mbTarg.GetComponent<PowerArcSource>();

        targetsInRange.Add(info);
    }

    void OnTargetExit(TargetInfo ti)
    {
        if (debugLog == true)
        {
            Debug.Log("target exit " + ti.target, ti.target as Object);
        }

        if (ti.powerReceiver != null)
        {
            ti.powerReceiver.SetPower(false);
        }

        if (ti.dude != null)
        {
            ti.dude.SetElectrocuted(false);
        }

        if (ti.arcSource != null)
        {
            ti.arcSource.RemoveAllTargets();
        }
    }

    void OnTargetUpdate(TargetInfo ti)
    {
        if (ti.dude != null && ti.dude.isDead == false)
        {
            // Electrocution and power are set again every frame, not just on entry.
            ti.dude.SetElectrocuted(true);

            if (ti.dude.needsPower == false)
            {

                //insta-kill zones
                float dist = Vector2.Distance(ti.lastSegmentPos, ti.xform.position);
                // Critters that do not need power die within their radius plus
                // critterInstaKillRadius of the arc's anchor: radius 0.5 with a kill radius of 1
                // kills within 1.5.
                if (this.allowInstaKill == true &&  dist < ti.dude.radius + config.critterInstaKillRadius)
                {
                    if (ti.dude.currentState is CritterElectrocutedState)
                    {
                        (ti.dude.currentState as CritterElectrocutedState).OnInstaKill();
                    }

                    ti.dude.Die(WalkyDude.DeathType.Electrified, 1);
                }
            }
        }


        if (ti.powerReceiver != null)
        {
            ti.powerReceiver.SetPower(true);
        }
    }

    void RemoveAllTargets()
    {
        if (targetsInRange.Count == 0)
        {
            return;
        }

        //need to copy the list, otherwise we modify the list while iterating
        //and remove the wrong objects.
        //we cache the list to avoid allocing each time.
        targetListClone.AddRange(targetsInRange);
        targetsInRange.Clear();
        // targetsInRange is already empty, so RemoveTarget's list removal does nothing and only
        // the effects and dictionary entries are cleaned up.
        for (int i = targetListClone.Count - 1; i >= 0; i--)
        {
            RemoveTarget(targetListClone[i].target);
        }
        targetListClone.Clear();
    }

    void OnDrawGizmosSelected()
    {
        if (config == null)
        {
            return;
        }

        // Rings show entry reach, exit reach, critter reach and wireless node reach around this
        // object.
        DebugUtil.DebugDrawCircle(transform.position, config.defaultRadius, Color.red);
        DebugUtil.DebugDrawCircle(transform.position, config.defaultRadius + config.disconnectPadding, Color.magenta);
        DebugUtil.DebugDrawCircle(transform.position, config.roboCritterRadius, Color.grey);
        DebugUtil.DebugDrawCircle(transform.position, config.wirelessNodeRadius, Color.white);
    }
}
