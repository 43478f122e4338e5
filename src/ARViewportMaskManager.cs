/*
 * Builds a box-shaped viewport around the camera rectangle taken from a CameraSmartBounds. Mask
 * quads sit outside each edge of that rectangle, and side and back panels form a box boxDepth deep
 * behind frontZ. A front frame, its shadow, the wires, a floor and inner walls complete the box.
 * Awake finds the bounds and Start copies its camRect once, then lays out the static pieces
 * through UpdateQuads and UpdateInsideBox. Each frame, Update only moves the inner walls, which
 * spread around the world camera while the portal manager reports it is inside the box. After each
 * quad's scale is set, AutoScaleTexture is called so the paper texture keeps the same density.
 */
using UnityEngine;

public class ARViewportMaskManager : MonoBehaviour {

	public ARController controller;

	public Transform topQuad;
	public Transform leftQuad;
	public Transform rightQuad;
	public Transform bottomQuad;
	public Transform floorQuad;
	public Transform innerViewportQuad;
	public Transform floorMarker;
	public Transform centerMarker;

	public SimpleQuad boxSideL;
	public Transform boxSideLxform;
	public SimpleQuad boxSideR;
	public Transform boxSideRxform;
	public SimpleQuad boxSideT;
	public Transform boxSideTxform;
	public SimpleQuad boxSideB;
	public Transform boxSideBxform;
	public SimpleQuad boxSideBehind;
	public Transform boxSideBehindXform;

	public Transform secretObject;

	public SimpleQuad insideWallTop;
	public SimpleQuad insideWallLeft;
	public SimpleQuad insideWallRight;
	public SimpleQuad insideWallBottom;
	public SimpleQuad insideWallBackground;

	public SimpleQuadScale9 insideWallFrame;

	public tk2dSlicedSprite floorAO;
	public Transform floorAOContainer;

	public SimpleQuadScale9 frontFrame;
	public tk2dSlicedSprite frontFrameShadow;

	public LineRenderer leftWire;
	public LineRenderer rightWire;

	/// <summary>
	/// Found in Awake, so Start can read the camRect that CameraSmartBounds fills in its own Awake.
	/// </summary>
	private CameraSmartBounds bounds;
	/// <summary>
	/// Snapshot copied in Start or ForceUpdate; later changes to bounds.camRect are not picked up
	/// here.
	/// </summary>
	private Rect camRect;

	public float innerWallPaddingBottom = 10f;
	public float innerWallPaddingTop = 10f;
	public float innerWallPaddingSides = 10f;
	public float innerWallDepth = 20f;
	public float innerBackgroundZ = 30f;
	public float paperTileUnit = 1f;
	/// <summary>
	/// Side length of the oversized inner planes; UpdateBoxInnerPositions also uses it to set their
	/// z.
	/// </summary>
	float innerPlaneSize = 1000f;

	public float frontZ;
	public float boxDepth = 20f;
	/// <summary>
	/// Depth midpoint of the box, e.g. frontZ 0 and boxDepth 20 give 10.
	/// </summary>
	public float CenterZ => frontZ + boxDepth * 0.5f;

	/// <summary>
	/// Multiplies floorAO's border values in UpdateFloorAO to convert them into dimension units.
	/// </summary>
	public float floorAOtextureSize = 382f;

	public float frameShadowOffsetZ = 0.02f;

	void Awake() {
		bounds = FindObjectOfType<CameraSmartBounds>();
	}

	void Start() {
		camRect = bounds.camRect;
		UpdateQuads();
		UpdateInsideBox();
	}

	void Update() {
		UpdateBoxInnerPositions();
	}


	/// <summary>
	/// Lays out every piece that depends only on camRect, frontZ and boxDepth.
	/// </summary>
	void UpdateQuads() {

		var a = camRect;
		float frontZ = this.frontZ;
		float backZ = this.frontZ + boxDepth;
		float middleZ = Mathf.Lerp( frontZ, backZ, 0.5f );

		// top
		float wiggleMargin = -0f; // don't wiggle

		// Each mask quad is offset by half its own scale so its inner edge lies on the rect edge,
		// e.g. yMax 50 and scale.y 100 put the centre at 100 and the lower edge at 50.
		topQuad.SetWorldY( a.yMax + topQuad.localScale.y * 0.5f - wiggleMargin );
		topQuad.SetWorldZ( this.frontZ );
		// botton
		bottomQuad.SetWorldY( a.yMin - bottomQuad.localScale.y * 0.5f );
		bottomQuad.SetWorldZ( this.frontZ );
		// l/r
		leftQuad.SetWorldX( a.xMin - leftQuad.localScale.x * 0.5f + wiggleMargin );
		leftQuad.SetWorldZ( this.frontZ );
		rightQuad.SetWorldX( a.xMax + rightQuad.localScale.x * 0.5f - wiggleMargin );
		rightQuad.SetWorldZ( this.frontZ );


		// ground
		floorQuad.SetWorldY( floorMarker.position.y );
		floorQuad.SetWorldZ( this.frontZ - floorQuad.localScale.x * 0.5f ); // good

		// edge sides
		boxSideLxform.position = new Vector3( a.xMin, a.center.y, middleZ );
		boxSideRxform.position = new Vector3( a.xMax, a.center.y, middleZ );
		boxSideTxform.position = new Vector3( a.center.x, a.yMax, middleZ );
		boxSideBxform.position = new Vector3( a.center.x, a.yMin, middleZ );
		boxSideBehindXform.position = new Vector3( a.center.x, a.center.y, backZ );
		frontFrame.transform.position = new Vector3( a.center.x, a.center.y, this.frontZ );

		boxSideL.scale = new Vector2( boxDepth, a.height + wiggleMargin );
		boxSideR.scale = new Vector2( boxDepth, a.height + wiggleMargin );
		boxSideT.scale = new Vector2( a.width + wiggleMargin, boxDepth );
		boxSideB.scale = new Vector2( a.width + wiggleMargin, boxDepth );
		boxSideBehind.scale = new Vector2( a.width, a.height );
		// Reads the side panel positions set just above, so this equals a.width by a.height.
		frontFrame.scale = new Vector2( boxSideRxform.position.x - boxSideLxform.position.x, boxSideTxform.position.y - boxSideBxform.position.y );

		// Texture tiling is set from the scales assigned above, so these calls must come after
		// them.
		AutoScaleTexture( boxSideL );
		AutoScaleTexture( boxSideR );
		AutoScaleTexture( boxSideT );
		AutoScaleTexture( boxSideB );
		AutoScaleTexture( boxSideBehind );
		AutoScaleTexture( frontFrame );

		// the inner area
		innerViewportQuad.position = new Vector3( a.center.x, a.center.y, this.frontZ );
		// Shrinks the opening by the frame's bottom inset on all four sides, e.g. width 100 and
		// inset 5 give 90.
		innerViewportQuad.localScale = new Vector3( a.width - frontFrame.bottomInset * 2f, a.height - frontFrame.bottomInset * 2f, 1f );

		centerMarker.SetWorldXY( a.center.x, a.center.y );


		// update frame shadow - variable sizes
		// Idea:
		// scale it to fit border pieces, and use all the dynamic width for center stretch
		// since it's 32x32, the middle part is 24px, and thus 24/32th is branding || padding || mask border 
		Vector2 shadowCurrentScale = frontFrameShadow.scale;
		// Each span is multiplied by 100 over the sprite's current scale, e.g. a frame width of 40
		// with scale.x 2 gives dimension 2000.
		Vector2 shadowNewSize = new Vector2( ( boxSideRxform.position.x - boxSideLxform.position.x ) * ( 100f / shadowCurrentScale.x ), ( boxSideTxform.position.y - boxSideBxform.position.y ) * ( 100f / shadowCurrentScale.y ) );
		frontFrameShadow.dimensions = shadowNewSize;
		// Places the shadow frameShadowOffsetZ deeper than the frame so the two do not share a
		// depth.
		frontFrameShadow.transform.position = new Vector3( a.center.x, a.center.y, frontZ + frameShadowOffsetZ );

		// update the "wires" holding the screen frame
		leftWire.transform.position = new Vector3( a.xMin + a.size.x * 0.25f, a.yMax, middleZ );
        rightWire.transform.position = new Vector3(a.xMin + a.size.x * 0.75f, a.yMax, middleZ);
    }

	/// <summary>
	/// Centres the floor shadow under the box at floor height and mid depth, then adds the caller's
	/// offset and rotation. Its size covers the rect width and the box depth.
	/// </summary>
	public void UpdateFloorAO( Vector3 offset, Quaternion rot ) {
		var a = camRect;
		float frontZ = this.frontZ;
		float backZ = this.frontZ + boxDepth;
		float middleZ = Mathf.Lerp( frontZ, backZ, 0.5f );
		floorAOContainer.position = new Vector3( a.center.x, floorMarker.position.y, middleZ ) + offset;
		floorAOContainer.transform.rotation = rot;

		Vector2 currentScale = floorAO.scale;
		Vector2 newSize = new Vector2( a.size.x * ( 100f / currentScale.x ), boxDepth * ( 100f / currentScale.y ) );
		// Adds the borders, e.g. borderLeft 0.1 times 382 adds 38.2 to the width.
		newSize += new Vector2( floorAO.borderLeft * floorAOtextureSize, floorAO.borderTop * floorAOtextureSize );
		floorAO.dimensions = newSize;
	}

	/// <summary>
	/// Sizes the inner walls to the rect plus padding and innerWallDepth. The frame's insets are
	/// the bottom padding plus the front frame's inset.
	/// </summary>
	void UpdateInsideBox_ProperSize() {
		Rect camRect = this.camRect;

		float innerWallLeft = camRect.min.x - innerWallPaddingSides;
		float innerWallRight = camRect.max.x + innerWallPaddingSides;
		float innerWallBottom = camRect.min.y - innerWallPaddingBottom;
		float innerWallTop = camRect.max.y + innerWallPaddingTop;
		float innerWallWidth = innerWallRight - innerWallLeft;
		float innerWallHeight = innerWallTop - innerWallBottom;

		// Centres the walls half their depth behind frontZ, plus 0.1.
		float innerWallZ = innerWallDepth * 0.5f + frontZ + 0.1f;

		// update the inner background walls
		insideWallBottom.scale = new Vector2( innerWallWidth, innerWallDepth );
		insideWallBottom.transform.position = new Vector3( camRect.center.x, innerWallBottom, innerWallZ );
		this.AutoScaleTexture( insideWallBottom );

		insideWallLeft.Scale = new Vector2( innerWallDepth, innerWallHeight );
		insideWallLeft.transform.position = new Vector3( innerWallLeft, camRect.center.y, innerWallZ );
		this.AutoScaleTexture( insideWallLeft );

		insideWallRight.Scale = new Vector2( innerWallDepth, innerWallHeight );
		insideWallRight.transform.position = new Vector3( innerWallRight, camRect.center.y, innerWallZ );
		this.AutoScaleTexture( insideWallRight );

		insideWallTop.Scale = new Vector2( innerWallWidth, innerWallDepth );
		insideWallTop.transform.position = new Vector3( camRect.center.x, innerWallTop, innerWallZ );
		this.AutoScaleTexture( insideWallTop );

		insideWallBackground.Scale = new Vector2( innerWallWidth, innerWallHeight );
		insideWallBackground.transform.position = new Vector3( camRect.center.x, camRect.center.y, innerBackgroundZ );
		this.AutoScaleTexture( insideWallBackground );

		insideWallFrame.Scale = new Vector2( innerWallWidth, innerWallHeight );
		insideWallFrame.bottomInset = innerWallPaddingBottom + frontFrame.bottomInset;
		insideWallFrame.topInset = insideWallFrame.bottomInset;
		insideWallFrame.leftInset = insideWallFrame.bottomInset;
		insideWallFrame.rightInset = insideWallFrame.bottomInset;
		this.AutoScaleTexture( insideWallFrame );
	}

	/// <summary>
	/// Makes every inner wall an innerPlaneSize square, so the walls reach far past the opening;
	/// UpdateBoxInnerPositions sets their positions.
	/// </summary>
	void UpdateInsideBox() {
		Rect camRect = this.camRect;

		insideWallBottom.scale = new Vector2( innerPlaneSize, innerPlaneSize );
		this.AutoScaleTexture( insideWallBottom );

		insideWallLeft.Scale = new Vector2( innerPlaneSize, innerPlaneSize );
		this.AutoScaleTexture( insideWallLeft );

		insideWallRight.Scale = new Vector2( innerPlaneSize, innerPlaneSize );
		this.AutoScaleTexture( insideWallRight );

		insideWallTop.Scale = new Vector2( innerPlaneSize, innerPlaneSize );
		this.AutoScaleTexture( insideWallTop );

		insideWallBackground.Scale = new Vector2( innerPlaneSize, innerPlaneSize );
		this.AutoScaleTexture( insideWallBackground );

		// The frame's opening matches camRect, e.g. (1000 + w) minus two insets of 500 leaves w.
		insideWallFrame.Scale = new Vector2( innerPlaneSize + camRect.width, innerPlaneSize + camRect.height );
		insideWallFrame.transform.position = new Vector3( camRect.center.x, camRect.center.y, frontZ );
		insideWallFrame.bottomInset = innerPlaneSize * 0.5f;
		insideWallFrame.topInset = insideWallFrame.bottomInset;
		insideWallFrame.leftInset = insideWallFrame.bottomInset;
		insideWallFrame.rightInset = insideWallFrame.bottomInset;
		this.AutoScaleTexture( insideWallFrame );

		UpdateBoxInnerPositions();

		// Puts secretObject at the centre x, halfway into the top padding, e.g. yMax 50 and
		// padding 10 give y 55.
		secretObject.position = secretObject.position.SetY( camRect.yMax + innerWallPaddingTop * 0.5f ).SetX( camRect.center.x );
	}

	/// <summary>
	/// Walls sit at the padded rect edges. Their z is half the plane size past frontZ plus 0.1, so
	/// their near edge starts just behind the front; e.g. frontZ 0 gives 500.1.
	/// </summary>
	void UpdateBoxInnerPositions() {
		Rect camRect = this.camRect;

		float innerWallLeft = camRect.min.x - innerWallPaddingSides;
		float innerWallRight = camRect.max.x + innerWallPaddingSides;
		float innerWallBottom = camRect.min.y - innerWallPaddingBottom;
		float innerWallTop = camRect.max.y + innerWallPaddingTop;

		float innerWallZ = innerPlaneSize * 0.5f + frontZ + 0.1f;
		float backgroundZ = innerBackgroundZ;

		// Inside the box, the left, right and top walls and the background move out to keep at
		// least 5 units around the camera; the bottom wall stays put.
		if( controller.portalManager.IsInsideBox ) {
			// stretch to frame the critter
			Vector3 pos = controller.WorldCamera.transform.position;
			float additionalBuffer = 5f;
			backgroundZ = Mathf.Max( backgroundZ, pos.z + additionalBuffer );
			innerWallLeft = Mathf.Min( innerWallLeft, pos.x - additionalBuffer );
			innerWallRight = Mathf.Max( innerWallRight, pos.x + additionalBuffer );
			innerWallTop = Mathf.Max( innerWallTop, pos.y + additionalBuffer );
		} else {
			innerWallZ += 0.5f; // push walls in front of the background to avoid overlapping the land
		}

		insideWallBottom.transform.position = new Vector3( camRect.center.x, innerWallBottom, innerWallZ );
		insideWallLeft.transform.position = new Vector3( innerWallLeft, camRect.center.y, innerWallZ );
		insideWallRight.transform.position = new Vector3( innerWallRight, camRect.center.y, innerWallZ );
		insideWallTop.transform.position = new Vector3( camRect.center.x, innerWallTop, innerWallZ );
		insideWallBackground.transform.position = new Vector3( camRect.center.x, camRect.center.y, backgroundZ );
	}

	/// <summary>
	/// Sets UV size to scale over paperTileUnit, so the texture repeats once per unit, e.g. scale
	/// 20 gives 20 repeats. Rebuild applies the change to the mesh.
	/// </summary>
	void AutoScaleTexture( SimpleQuad quad ) {
		quad.uvRect.width = quad.scale.x / paperTileUnit;
		quad.uvRect.height = quad.scale.y / paperTileUnit;
		quad.Rebuild();
	}
	/// <summary>
	/// Same tiling rule for nine-sliced quads.
	/// </summary>
	void AutoScaleTexture( SimpleQuadScale9 quad ) {
		quad.uvRect.width = quad.scale.x / paperTileUnit;
		quad.uvRect.height = quad.scale.y / paperTileUnit;
		quad.Rebuild();
	}

	/// <summary>
	/// Reads GetBoundsRect directly because in the editor the bounds' Awake may not have run. This
	/// yields the base rect without split padding.
	/// </summary>
	[ContextMenu( "Update In Editor" )]
	void ForceUpdate() {
		bounds = FindObjectOfType<CameraSmartBounds>();
		camRect = bounds.GetBoundsRect();
		UpdateQuads();
		UpdateInsideBox();
	}
}
