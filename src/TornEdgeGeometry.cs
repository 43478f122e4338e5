/*
 * Builds a procedural mesh for a textured strip. It has a main quad covering the maskStart to
 * maskEnd fraction of dimensions, plus an optional side strip on the left and optional fade strips
 * above and below that go transparent. Vertex colours blend from bottomColor at the lower edge to
 * topColor at the upper edge, scaled by alpha, and v repeats once per texSize.y units. Regenerate
 * rebuilds the whole mesh: Awake calls it first, the property setters only mark it dirty, and
 * LateUpdate rebuilds at most once per frame, also in the editor.
 */
using UnityEngine;

[ExecuteInEditMode]
public class TornEdgeGeometry : MonoBehaviour
{
    public Vector2 dimensions = new Vector2(1f, 1f); // in tk2d units
    /// <summary>
    /// maskStart and maskEnd are fractions of dimensions; (0,0) to (1,1) covers the whole area.
    /// </summary>
    public Vector2 maskStart = new Vector2(0f, 0f);
    public Vector2 maskEnd = new Vector2(1f, 1f);
    public tk2dBaseSprite.Anchor anchor = tk2dBaseSprite.Anchor.MiddleCenter;

    public Color topColor = Color.white;
    public Color bottomColor = Color.white;

    public Vector2 uvStartOffset = Vector2.zero;

    public Vector2 uvOffsetAnimSpeed = Vector2.zero;

    public Vector2 texSize;

    public UVRect uvRect;//the uv coordinates within the sprite to use

    /// <summary>
    /// Width of the side strip left of the main quad; a value of 0 or less leaves the strip out.
    /// </summary>
    public float edgeExtend = 0f;

    public UVRect edgeUVRect;

    /// <summary>
    /// Heights of the fade strips above and below the main quad; a value of 0 or less leaves that
    /// strip out.
    /// </summary>
    public float alphaTopExtend = 0;
    public float alphaBottomExtend = 0;

    public float alpha = 1f;

    public bool hasUV2;


    private MeshBuilder meshBuilder;

    #region Property Interface
    /// <summary>
    /// Each setter marks the mesh dirty so LateUpdate rebuilds it. Writing the public fields
    /// directly does not, so that path needs a Regenerate call.
    /// </summary>
    public float MaskStartX
    {
        get
        {
            return maskStart.x;
        }
        set
        {
            maskStart.x = value;
            _dirty = true;
        }
    }
    public float MaskStartY
    {
        get
        {
            return maskStart.y;
        }
        set
        {
            maskStart.y = value;
            _dirty = true;
        }
    }
    public float MaskEndX
    {
        get
        {
            return maskEnd.x;
        }
        set
        {
            maskEnd.x = value;
            _dirty = true;
        }
    }
    public float MaskEndY
    {
        get
        {
            return maskEnd.y;
        }
        set
        {
            maskEnd.y = value;
            _dirty = true;
        }
    }
    public Color TopColor
    {
        get
        {
            return topColor;
        }
        set
        {
            topColor = value;
            _dirty = true;
        }
    }
    public Color BottomColor
    {
        get
        {
            return bottomColor;
        }
        set
        {
            bottomColor = value;
            _dirty = true;
        }
    }
    public float Alpha
    {
        get
        {
            return alpha;
        }
        set
        {
            alpha = value;
            _dirty = true;
        }
    }
    public Vector2 Dimensions
    {
        get
        {
            return dimensions;
        }
        set
        {
            dimensions = value;
            _dirty = true;
        }
    }
    #endregion

    void Awake()
    {
        // Regenerate creates meshBuilder, so it must run before the mesh is handed to PostEffect
        // below.
        Regenerate();

        var postEffect = GetComponent<PostEffect>();
        if (postEffect != null)
        {
            postEffect.mesh = meshBuilder.mesh;
        }

        origLocalPos = transform.localPosition;
        origDimensions = dimensions;
    }

    Vector3 origLocalPos;
    Vector2 origDimensions;

    /// <summary>
    /// Restores the local position and dimensions recorded in Awake. It does not mark the mesh
    /// dirty, so the mesh keeps its old size until the next rebuild.
    /// </summary>
    public void Reset()
    {
        transform.localPosition = origLocalPos;
        dimensions = origDimensions;
    }

    public void Regenerate()
    {
        _dirty = false;

        Vector2 maskEndPixelSpace = new Vector2(dimensions.x * maskEnd.x, dimensions.y * maskEnd.y);
        int numTex = Mathf.CeilToInt(maskEndPixelSpace.y / texSize.y);

        if (meshBuilder == null)
        {
            meshBuilder = new MeshBuilder();
        }
        meshBuilder.Reset();

        bool addEdge = edgeExtend > 0f;
        bool addTopAlphaSection = alphaTopExtend > 0f;
        bool addBottomAlphaSection = alphaBottomExtend > 0f;

        // Each fade strip adds only two vertices because it reuses two of the main quad's. With
        // every part on, the mesh has 8 triangles and 12 vertices.
        int numTriangles = 2;//2 for the main edge area
        int numVertices = 4;//4 for the main area
        if (addEdge)
        {
            numTriangles += 2;
            numVertices += 4;
        }
        if (addTopAlphaSection)
        {
            numTriangles += 2;
            numVertices += 2;
        }
        if (addBottomAlphaSection)
        {
            numTriangles += 2;
            numVertices += 2;
        }

        meshBuilder.EnsureTriangleCapacity(numTriangles);
        meshBuilder.EnsureVertexCapacity(numVertices);

        // Subtracted from every vertex so the anchor point lands at the local origin; a normalized
        // anchor of (0.5,0.5) with dimensions (4,2) shifts each vertex by (2,1).
        var pivotDiff = this.anchor.GetNormalizedAnchor();
        pivotDiff.x *= dimensions.x;
        pivotDiff.y *= dimensions.y;

        var tbColor = bottomColor;
        var ttColor = topColor;
        tbColor.a *= alpha;
        ttColor.a *= alpha;

        // Example: dimensions (4,2), maskStart (0,0) and maskEnd (1,0.5) give start (0,0) and end
        // (4,1).
        var start = new Vector2(maskStart.x * dimensions.x, maskStart.y * dimensions.y);
        var end = new Vector2(dimensions.x * maskEnd.x, dimensions.y * maskEnd.y);

        // v runs one texture height per texSize.y units, scaled by uvRect.height and offset by uvRect.y.
        var uvStartY = start.y / texSize.y * uvRect.height + uvRect.y;
        // Example: end.y 1, texSize.y 2, uvRect.height 0.5 and uvRect.y 0.25 give 1 / 2 × 0.5 +
        // 0.25 = 0.5. texSize.y must be nonzero, or v becomes infinite or NaN.
        var uvEndY = end.y / texSize.y * uvRect.height + uvRect.y;

        //[0]--[2]
        // |  / |
        // | /  |
        //[1]--[3]
        //main edge
        meshBuilder.AddTriangleOffset(0, 2, 1);
        meshBuilder.AddTriangleOffset(2, 3, 1);
        // The main quad is added first after Reset, so its vertices are 0 to 3: 0 at
        // (start.x,start.y), 1 at (end.x,start.y), 2 at (start.x,end.y) and 3 at (end.x,end.y).
        // The fade strips below use these indices. u comes from uvRect's corners, while v comes
        // from the values computed above: lower vertices get uvStartY and upper ones uvEndY.
        meshBuilder.AddVertex(new Vector3(start.x, start.y, 0f) - pivotDiff, uvRect.topLeft.SetY(uvStartY), tbColor, hasUV2);
        meshBuilder.AddVertex(new Vector3(end.x, start.y, 0f) - pivotDiff, uvRect.topRight.SetY(uvStartY), tbColor, hasUV2);
        meshBuilder.AddVertex(new Vector3(start.x, end.y, 0f) - pivotDiff, uvRect.bottomLeft.SetY(uvEndY), ttColor, hasUV2);
        meshBuilder.AddVertex(new Vector3(end.x, end.y, 0f) - pivotDiff, uvRect.bottomRight.SetY(uvEndY), ttColor, hasUV2);

        if (addEdge)
        {
            //[0]--[2]
            // |  / |
            // | /  |
            //[1]--[3]
            var edgeStart = start;
            edgeStart.x -= edgeExtend;
            var edgeEnd = end;
            // This works out to start.x, so the strip runs from start.x - edgeExtend to the main
            // quad's left side; for example, start.x 0 with edgeExtend 0.5 gives -0.5 to 0.
            edgeEnd.x -= dimensions.x * (maskEnd.x - maskStart.x);
            //edge extension base color
            meshBuilder.AddTriangleOffset(0, 2, 1);
            meshBuilder.AddTriangleOffset(2, 3, 1);
            // These four vertices reuse the main quad's heights, v values and colours, and take u
            // from edgeUVRect.
            meshBuilder.AddVertex(new Vector3(edgeStart.x, edgeStart.y, 0f) - pivotDiff, edgeUVRect.topLeft.SetY(uvStartY), tbColor, hasUV2);
            meshBuilder.AddVertex(new Vector3(edgeEnd.x, edgeStart.y, 0f) - pivotDiff, edgeUVRect.topRight.SetY(uvStartY), tbColor, hasUV2);
            meshBuilder.AddVertex(new Vector3(edgeStart.x, edgeEnd.y, 0f) - pivotDiff, edgeUVRect.bottomLeft.SetY(uvEndY), ttColor, hasUV2);
            meshBuilder.AddVertex(new Vector3(edgeEnd.x, edgeEnd.y, 0f) - pivotDiff, edgeUVRect.bottomRight.SetY(uvEndY), ttColor, hasUV2);
        }

        if (addTopAlphaSection)
        {
            var alphaEnd = end;
            // Example: end.y 1 with alphaTopExtend 0.5 puts the new row at 1.5, and v keeps
            // repeating with the same formula.
            alphaEnd.y += alphaTopExtend;
            float uvEndY2 = alphaEnd.y / texSize.y * uvRect.height + uvRect.y;
            Color32 ttColorT = ttColor;
            // Alpha 0 on the new row makes the vertex colour fade linearly from the top colour to
            // transparent across the strip.
            ttColorT.a = 0;

            //[0]--[2]
            // |  / |
            // | /  |
            //[1]--[3]
            meshBuilder.AddTriangle(3, meshBuilder.CurrentVertex, meshBuilder.CurrentVertex + 1);
            // CurrentVertex is the index the next AddVertex will get, so these triangles join main
            // vertices 2 and 3 to the two vertices added below, whether or not the side strip came
            // first.
            meshBuilder.AddTriangle(2, meshBuilder.CurrentVertex, 3);
            meshBuilder.AddVertex(new Vector3(start.x, alphaEnd.y, 0f) - pivotDiff, uvRect.bottomLeft.SetY(uvEndY2), ttColorT, hasUV2);
            meshBuilder.AddVertex(new Vector3(end.x, alphaEnd.y, 0f) - pivotDiff, uvRect.bottomRight.SetY(uvEndY2), ttColorT, hasUV2);
        }

        if (addBottomAlphaSection)
        {
            var alphaStart = start;
            alphaStart.y -= alphaBottomExtend;
            float uvStartY2 = alphaStart.y / texSize.y * uvRect.height + uvRect.y;
            Color32 tbColorT = tbColor;
            tbColorT.a = 0;
            //[0]--[2]
            // |  / |
            // | /  |
            //[1]--[3]
            meshBuilder.AddTriangle(1, meshBuilder.CurrentVertex, meshBuilder.CurrentVertex + 1);
            // Mirrors the top strip, joining main vertices 0 and 1 to a transparent row
            // alphaBottomExtend below start.y.
            meshBuilder.AddTriangle(0, meshBuilder.CurrentVertex, 1);

            meshBuilder.AddVertex(new Vector3(start.x, alphaStart.y, 0f) - pivotDiff, uvRect.topLeft.SetY(uvStartY2), tbColorT, hasUV2);
            meshBuilder.AddVertex(new Vector3(end.x, alphaStart.y, 0f) - pivotDiff, uvRect.topRight.SetY(uvStartY2), tbColorT, hasUV2);
        }

        meshBuilder.UpdateMesh();

        var mf = GetComponent<MeshFilter>();
        if (mf != null)
        {
            mf.sharedMesh = meshBuilder.mesh;
        }

        // Only a true value is passed on; turning hasUV2 off leaves the SplittableMesh flag
        // unchanged.
        if (hasUV2)
        {
            var splitMesh = GetComponent<SplittableMesh>();
            if (splitMesh != null)
            {
                splitMesh.hasUV2 = hasUV2;
            }
        }
    }

    bool _dirty;

    void LateUpdate()
    {
        // Runs after every Update in the frame, so several property changes cost a single rebuild.
        if (_dirty)
        {
            Regenerate();
            _dirty = false;
        }
    }

    void Update()
    {
    }
}
