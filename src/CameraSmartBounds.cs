/*
 * The RectTransform defines the base camera bounds. Each frame they grow by the summed absolute
 * offsets of all splits, are stored in camRect and, if enabled, are passed to the camera
 * controller.
 */
using UnityEngine;

/// <summary>
/// Control camera bounds for landscapes and box scene
/// </summary>
public class CameraSmartBounds : MonoBehaviour {

	/// <summary>
	/// Fetched lazily by the gizmo methods and GetBoundsRect, which can run in the editor before
	/// Awake.
	/// </summary>
	RectTransform xform;

	public bool updateCameraRect = true;

    Vector2 paddingSize;
    Vector2 visibilityPadding = new Vector2(95f, 85f);
    [System.NonSerialized()]
	public Rect camRect;

	void Awake() {
		xform = GetComponent<RectTransform>();
        // Sets an unpadded camRect early, so other components can read it in Start.
        UpdateCameraBounds(Vector2.zero);
	}

	void Update() {
		OnSplitLocked();
    }

    void OnSplitLocked() {
        var extraBounds = Vector2.zero;
        // e.g. offsets (3,-2) and (-1,4) give extra (4,6).
        foreach (var split in GameController.instance.splitManager.splitter.splitStack) {
            extraBounds.x += Mathf.Abs(split.leftOffset.x);
            extraBounds.y += Mathf.Abs(split.leftOffset.y);
        }
        UpdateCameraBounds(extraBounds);
    }

    void UpdateCameraBounds(Vector2 extraSize) {
        var bounds = GetBoundsRect();
        // Grows each side by the extra size, e.g. (0,0,10,10) with extra (4,6) becomes
        // (-4,-6,18,22).
        bounds.position -= extraSize;
        bounds.size += extraSize * 2;
        paddingSize = extraSize;

        camRect = bounds;
        if (!updateCameraRect) {
            return;
        }
        GameController.instance.cameraController.SetCameraBoundsRect(bounds);
    }

    public Rect GetBoundsRect() {
		if( xform == null ) {
			xform = GetComponent<RectTransform>();
		}
		// Treats the transform's world position as the rect's centre.
		var bounds = new Rect( xform.position - (Vector3)xform.rect.size * 0.5f, xform.rect.size );
		return bounds;
	}

	void OnDrawGizmos() {
		if( xform == null ) {
			xform = GetComponent<RectTransform>();
		}
		Gizmos.color = Color.yellow;
        Gizmos.DrawWireCube(xform.position, xform.rect.size + paddingSize * 2);

        Gizmos.color = Color.red;
        Gizmos.DrawWireCube(xform.position, xform.rect.size + visibilityPadding);

        Gizmos.color = Color.cyan;
		Gizmos.DrawWireCube( xform.position,xform.rect.size );

	}

	void OnDrawGizmosSelected() {
		if( xform == null ) {
			xform = GetComponent<RectTransform>();
		}
		Gizmos.color = Color.cyan.SetAlpha( 0.1f );
		Gizmos.DrawWireCube( xform.position,xform.rect.size );
	}

    /// <summary>
    /// Adds half the visibility padding to each side, with no split padding.
    /// </summary>
    public Rect MaxVisibleBounds {
        get {
            Rect rect = GetBoundsRect();
            rect.position -= visibilityPadding * 0.5f;
            rect.size += visibilityPadding;
            return rect;
        }
    }

	// helper method for setting this object's size and position to match the older camera bounds helper
	[ContextMenu( "Copy Old Bounds Settings" )]
	void CopyBoundsSettings() {

		// Copies the size and centre from a CameraBoundsHelper, then destroys that helper's
		// object.
		var helper = FindObjectOfType<CameraBoundsHelper>();

		if( helper == null ) {
			Debug.LogWarning( "No bounds helper to copy from !" );
			return;
		}

		var rect = helper.GetBoundsRect();

		xform.sizeDelta = rect.size;
		xform.position = rect.center;

		DestroyImmediate( helper.gameObject );
	}
}
