/*
 * Sends a screen tap to the interactive objects close to it. Wobblers and the spaceship are
 * hit-tested against bounding circles in unsplit space. Ropes, living critters and cable car
 * baskets are tested with fixed or radius-based distances around the tap. For objects off the z =
 * 0 plane, when an AR controller exists, the tap is projected again onto that object's depth plane
 * from the screen position.
 */
using System.Collections.Generic;
using Braremex;
using UnityEngine;

public class TapObjectSystem {
    public TapObjectSystem() { }

    public static void TapNearbyObjects(Vector3 tapWorldPos, Vector3 screenPos) {
        var hapticHappened = 0; //0 = none, 1 = quick, 2 = medium, 3 = long

        // Only the wobbler and spaceship tests use this unsplit point. Ropes, critters and cable
        // cars start from the raw world tap.
        var unsplitTapPos = GameController.instance.splitManager.GetUnsplitPosition(tapWorldPos);

        foreach (var wobbler in ObjectRegistry.wobblers) {
            if (Nearby(wobbler.splittableMesh, unsplitTapPos, screenPos)) {
                wobbler.GetTapped();
            }
        }

        // The spaceship is tested only when a GameController exists and the ship is active in the
        // hierarchy.
        var cruiser = GameController.instance != null ? GameController.instance.spaceship : null;
        if (cruiser != null
            && cruiser.gameObject.activeInHierarchy
            && Nearby(cruiser.splittableMesh, unsplitTapPos, screenPos)) {
            cruiser.wobbler.GetTapped();
        }

        //maybe ropes
        foreach (var rope in ObjectRegistry.ropes) {
            if (!rope.reactToTap) {
                continue;
            }

            // A rope with fewer than two segments is skipped.
            if (rope.numSegments < 2) {
                continue;
            }

            var repro = MaybeReprojectPoint(rope.xform.position.z, tapWorldPos, screenPos);

            var segmentIndex = -1;
            var closestPoint = rope.GetClosestPoint(repro, out segmentIndex);
            // An index of -1 means no closest segment was found. Otherwise the tap must lie within
            // 1 unit of the closest point in XY.
            if (segmentIndex != -1) {
                var distance = Vector2.Distance(closestPoint, repro);
                if (distance < 1f) {
                    rope.GetTapped(segmentIndex, tapWorldPos);
                }
            }
        }

        //maybe critters
        List<WalkyDude> critters = ObjectRegistry.allCritters;
        for (int i = 0; i < critters.Count; ++i) {
            var critter = critters[i];
            if (critter.isDead) {
                continue;
            }

            var point = MaybeReprojectPoint(critter.xform.position.z, tapWorldPos, screenPos);

            // Squared distances are compared, so the hit radius is the critter's radius times
            // sqrt(2.5), about 1.58. For example, radius 0.4 gives a tapDist of 0.4, which means
            // hits within about 0.63.
            float dist = ((Vector2) (critter.xform.position - point)).sqrMagnitude;
            float tapDist = critter.radius * critter.radius * 2.5f;

            if (dist > tapDist) {
                continue;
            }

            // CanBeTapped is checked only after the distance test passes.
            if (!critter.CanBeTapped) {
                continue;
            }

            critter.GetTapped();
        }

        //maybe cablecar
        List<Cablecar> cablecars = ObjectRegistry.cablecars;
        for (int i = 0; i < cablecars.Count; i++) {
            var cc = cablecars[i];
            var ccpos = cc.basketSprite.transform.position;

            var ccPoint = MaybeReprojectPoint(ccpos.z, tapWorldPos, screenPos);

            var distance = Vector2.Distance(ccpos, ccPoint);
            // The basket counts as hit within 1.5 units in XY, and it receives the projected tap
            // point.
            if (distance < 1.5f) {
                cc.TapBasket(ccPoint);
            }
        }


        if (hapticHappened > 0) {
            if (hapticHappened == 1) {
                Haptics.Impact(TapticPlugin.ImpactFeedback.Light);
            }
            else if (hapticHappened == 2) {
                Haptics.Impact(TapticPlugin.ImpactFeedback.Medium);
            }
            else if (hapticHappened >= 3) {
                Haptics.Impact(TapticPlugin.ImpactFeedback.Heavy);
            }
        }
    }

    /// <summary>
    /// Returns the original tap for objects at z = 0 or when there is no AR controller. Otherwise
    /// it projects the screen point onto the plane at z, and maps it into unsplit space when
    /// needsUnsplit is set.
    /// </summary>
    static Vector3 MaybeReprojectPoint(float z, Vector2 origTap, Vector3 screenPos, bool needsUnsplit = false) {
        if (z == 0.0f || GameController.instance.arController == null) {
            return origTap;
        }

        var repro = GameController.instance.arController.ScreenToObjectPlane(z, screenPos);

        if (needsUnsplit) {
            return GameController.instance.splitManager.GetUnsplitPosition(repro);
        }

        return repro;
    }

    static bool Nearby(SplittableMesh splittableMesh, Vector2 tapPos, Vector3 screenPos) {
        // When no projection happens, the tapPos passed in is already the unsplit point, so both
        // paths compare in unsplit space.
        tapPos = MaybeReprojectPoint(splittableMesh.xform.position.z, tapPos, screenPos, true);

        var unsplitPosition = splittableMesh.unsplitPosition;
        var unsplitV2 = (Vector2) unsplitPosition;
        // The circle centre is offset from the mesh's unsplit position, and a hit needs a distance
        // strictly less than the radius.
        float d = Vector2.Distance(unsplitV2 + splittableMesh.boundingCircleCenter, tapPos);
        if (d < splittableMesh.boundingCircleRadius)
            return true;
        return false;
    }
}
