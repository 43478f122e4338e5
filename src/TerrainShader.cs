/*
 * Declares only serialized fields, with no methods: an overlay, a list of Ferr2D path terrains,
 * texture size and scale, smoothing, erosion and inset counts, padding and distances, debug
 * switches and a remap curve.
 */
using UnityEngine;
using System.Collections.Generic;

public class TerrainShader : MonoBehaviour 
{
	public TerrainShaderOverlay overlay;

    public float textureUnitPrecision;

    public bool useRemapCurve;
    /// <summary>
    /// Defaults to a straight line from (0,0) to (1,1), so output equals input until the curve is
    /// edited.
    /// </summary>
    public AnimationCurve remapCurve = new AnimationCurve(
        new Keyframe(0, 0), 
        new Keyframe(1, 1)
    );

	public bool applySolidBorder;

    public float width = 10f;
    public float height = 10f;

    public float overlayPaddingWidth = 10f;
    public float overlayPaddingHeight = 10f;

	public float fadeDist = 5f;

    public bool checkTestPt;
    public Transform testPoint;

    public float resizePaddingWidth = 10f;
    public float resizePaddingHeight = 10f;

    public List<Ferr2DT_PathTerrain> terrains;

    public float scale = 0.5f;
    public int texWidth = 512; 
    public int texHeight = 512; 
    public RandomSettings random = new RandomSettings(-4, 4); 
    public bool debugDrawPolys;

    public Texture2D texture;

    public int smoothSize = 6; 
	public int smoothLoops = 1;

    public int erosionAmount = 1;
    public int erosionLoops = 8;

    public float insetDist = 3;
    public float insetFadeDist = 6;
    public int insetKernelSize = 4;

    public bool autoResizeShrinkBoundsPadding = true; 
	public bool useBoundsInAutoResize = true; 

    public bool includeBoundsInShading;

    /// <summary>
    /// Paired with the terrains list, which can also be filled by hand.
    /// </summary>
    public bool autoFindTerrains = true; 

}
