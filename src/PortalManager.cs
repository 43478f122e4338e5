/*
 * Tracks whether the AR world camera is in front of, behind, or inside the portal box, and
 * switches the camera's culling layers and the skybox cube to match. LateUpdate tests the camera
 * against a plane at zTestPlane, uses the bounds rect and the target's cube to tell inside from
 * behind, and hands each change to SetState. Start must run first: it records the skybox's
 * original placement, the bounds rect and the content mask. The query properties read the current
 * state and the AR camera's facing for other code.
 */
using UnityEngine;

public class PortalManager : MonoBehaviour
{
    public Camera worldCamera;
    public ARController arSystem;
    public PortalState portalState;
    public bool behindPlane;
    private Plane frontPlane;
    private CameraSmartBounds bounds;
    public enum PortalState
    {
        OutsideFront, OutsideBehind, InsideBox
    }
    public bool IsInsideBox
    {
        get {
            return portalState == PortalState.InsideBox;
        }
    }
    public bool IsLookingOutOfBox
    {
        get {
            if (portalState == PortalState.InsideBox) {
                // A negative dot product means the AR camera faces against the target's forward
                // axis; facing exactly opposite gives -1.
                float d = Vector3.Dot(arSystem.manager.arCamera.transform.forward, arSystem.scaleLink.arTarget.forward);
                return d < 0;
            }
            return false;
        }
    }
    public bool IsLookingAtBoxFront
    {
        get {
            if (portalState == PortalState.OutsideFront) {
                return Vector3.Dot(arSystem.manager.arCamera.transform.forward, arSystem.scaleLink.arTarget.forward) > 0;
            }
            else if (portalState == PortalState.InsideBox) {
                return IsLookingOutOfBox;
            }
            return false;
        }
    }
    public bool IsInBoxRect
    {
        get {
            Vector3 wp = arSystem.WorldCamera.transform.position;
            // Rect.Contains with a Vector3 tests only x and y, so the camera's depth is ignored.
            return camRect.Contains(wp);
        }
    }
    public bool IsInBoxPaddedRect(float padding)
    {
        Vector3 wp = arSystem.WorldCamera.transform.position;
        Rect r = camRect;
        // Growing size keeps the min corner, so padding extends only right and up: a 4 by 3 rect
        // at (0,0) with padding 1 covers x 0 to 5 and y 0 to 4.
        r.size += new Vector2(padding, padding);
        return r.Contains(wp);
    }
    public bool IsBehindBox
    {
        get {
            return portalState == PortalState.OutsideBehind;
        }
    }
    public bool IsInsideBoxCube
    {
        get {
            // Returns false while no AR target is tracked, before reading the target size.
            if (!arSystem.hasTarget) return false;

            Vector3 delta = arSystem.scaleLink.worldTarget.position - arSystem.scaleLink.worldCamera.transform.position;
            Vector3 size = arSystem.targetFinder.targetRect * 0.5f;

            // Shifting by half the height makes the cube rest on the target's position: with a
            // target height of 2 the camera must be between 0 and 2 units above the target, and
            // within half the width and depth either side.
            delta.y += size.y;
            return Mathf.Abs(delta.x) < size.x
                && Mathf.Abs(delta.y) < size.y
                && Mathf.Abs(delta.z) < size.z;
        }
    }

    public Transform skyboxCube;
    private Vector3 origSkyboxPos;
    private Vector3 origSkyboxScale;
    private Transform origSkyboxParent;
    private Rect camRect;

    public float zTestPlane = 0.1f;

    public LayerMask outsideFlags;
    public LayerMask contentFlags;
    public LayerMask insideFlags;

    void Start()
    {
        origSkyboxPos = skyboxCube.transform.position;
        origSkyboxScale = skyboxCube.transform.localScale;
        origSkyboxParent = skyboxCube.transform.parent;
        // With normal -z through z = zTestPlane, GetSide is true for points whose z is below
        // zTestPlane.
        frontPlane = new Plane(Vector3.back, new Vector3(0, 0, zTestPlane));
        bounds = arSystem.bounds;
        camRect = bounds.GetBoundsRect();
        int flags = worldCamera.cullingMask;
        // contentFlags becomes the camera's starting mask minus the inside and outside layers,
        // replacing any value set in the inspector.
        flags &= ~(outsideFlags.value | insideFlags.value);
        contentFlags.value = flags;
    }

    void LateUpdate()
    {
        // Behind means the camera's z has reached zTestPlane or beyond.
        bool behind = !frontPlane.GetSide(arSystem.WorldCamera.transform.position);
        // The state is re-chosen only when the camera crosses the plane; the checks below handle
        // entering or leaving the box while it stays on one side.
        if (behind != behindPlane) {
            behindPlane = behind;
            if (behindPlane) {
                if (IsInBoxRect) {
                    SetState(PortalState.InsideBox);
                }
                else {
                    SetState(PortalState.OutsideBehind);
                }
            }
            else {
                SetState(PortalState.OutsideFront);
            }
        }
        // Lets a camera already behind the plane switch to inside once it reaches the target's
        // cube, without a new plane crossing.
        if (portalState == PortalState.OutsideBehind && IsInsideBoxCube) {
            SetState(PortalState.InsideBox);
        }
        if (portalState == PortalState.InsideBox) {
            Vector3 wp = arSystem.WorldCamera.transform.position;
            // Dropping to or below the inside wall's bottom y puts the camera back to outside
            // behind, even while still behind the plane.
            var aboveWallBottom = wp.y > arSystem.boxManager.insideWallBottom.transform.position.y;
            if (!aboveWallBottom) {
                SetState(PortalState.OutsideBehind);
            }
        }
    }

    void ToggleFlags(LayerMask layers, bool val)
    {
        int flags = layers.value;
        if (val) {
            worldCamera.cullingMask |= flags;
        }
        else {
            worldCamera.cullingMask &= ~flags;
        }
    }

    void SetState(PortalState state)
    {
        PortalState prev = portalState;
        // A request for the current state does nothing, so the skybox is not re-placed and masks
        // are not re-applied.
        if (state == prev) return;
        portalState = state;
        if (state == PortalState.InsideBox) {
            // Inside the box the skybox is parented to the camera at its origin, ten times its
            // original scale.
            skyboxCube.transform.parent = worldCamera.transform;
            skyboxCube.transform.localPosition = Vector3.zero;
            skyboxCube.transform.localScale = origSkyboxScale * 10f;
            skyboxCube.transform.rotation = Quaternion.identity;
        }
        else {
            skyboxCube.transform.parent = origSkyboxParent;
            skyboxCube.transform.position = origSkyboxPos;
            skyboxCube.transform.localScale = origSkyboxScale;
            skyboxCube.transform.rotation = Quaternion.identity;
        }
        // Every state sets all three masks, so the camera mask comes out the same whichever state
        // came before; outside behind, the content layers are hidden.
        if (state == PortalState.OutsideFront) {
            ToggleFlags(contentFlags, true);
            ToggleFlags(insideFlags, false);
            ToggleFlags(outsideFlags, true);
        }
        else if (state == PortalState.OutsideBehind) {
            ToggleFlags(contentFlags, false);
            ToggleFlags(insideFlags, false);
            ToggleFlags(outsideFlags, true);
        }
        else if (state == PortalState.InsideBox) {
            ToggleFlags(contentFlags, true);
            ToggleFlags(insideFlags, true);
            ToggleFlags(outsideFlags, false);
        }
    }
}
