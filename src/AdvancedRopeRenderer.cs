/*
 * Builds a rope's line mesh every LateUpdate by walking the rope's segment positions, converted
 * into this object's local space, through a LineDrawer whose mesh is shared with the MeshFilter.
 * Width runs from startWidth to endWidth and can be shaped further by a RopeWidthCurve on the same
 * object. Color runs from startColor to endColor, and alpha fades with the remaining lifetime
 * while the rope is being destroyed. Each segment's UV advance scales with its spring length, and
 * a cut splits the color gradient at the cut point.
 */
using UnityEngine;
using System;

// Renders a rope using a line mesh
// Supports UVs, variable width/color
// Supports segment removal, fading

[ExecuteInEditMode]
public class AdvancedRopeRenderer : RopeRenderer {
    public UVRect ropeUVrect;
    public Color32 startColor = Color.white;
    public Color32 endColor = Color.white;
    public LineDrawer lineDrawer;

    public float uvStart;
    public float uvPerSegment = 0.3f;
    public float uvStartRandom, uvPerSegmentRandom;
    [NonSerialized]
    public RopeWidthCurve widthCurve;
    [NonSerialized]
    public bool hasWidthCurve;
    /// <summary>
    /// Serialized flag that keeps the random UV offsets from being added a second time on top of
    /// values already randomized.
    /// </summary>
    public bool hasDoneRandom;

    MeshFilter meshFilter;

    void CheckWidthCurve() {
        widthCurve = GetComponent<RopeWidthCurve>();
        hasWidthCurve = (widthCurve != null);
    }

    void Start() {
        CheckWidthCurve();
        lineDrawer = new LineDrawer(transform);
        // Limited to play mode so edit-mode runs never change the stored uvPerSegment and uvStart.
        if (!hasDoneRandom && Application.isPlaying) {
            uvPerSegment += UnityEngine.Random.value * uvPerSegmentRandom;
            uvStart += UnityEngine.Random.value * uvStartRandom;
            hasDoneRandom = true;
        }
        meshFilter = GetComponent<MeshFilter>();
        meshFilter.sharedMesh = lineDrawer.Mesh;
        randomStart = UnityEngine.Random.value * 100;
    }

    Color32 ScaleColorAlpha(Color32 color) {
        if (rope.isDestroying) {
            // Alpha scales by the fraction of lifetime left: alpha 200 with lifetime at half of
            // maxLifetime gives 100.
            color.a = (byte) Mathf.RoundToInt(color.a * (rope.lifetime / rope.maxLifetime));
        }
        return color;
    }

    float GetWidth(float prog) {
        // Halved because the drawer appears to extend this value to each side; startWidth 1,
        // endWidth 0.2 and prog 0.5 give 0.6 * 0.5 = 0.3 before any curve.
        float width = Mathf.Lerp(startWidth, endWidth, prog) * 0.5f;
        if (hasWidthCurve) {
            width *= widthCurve.widthCurve.Evaluate(prog);
        }
        return width;
    }

    float randomStart;

    void LateUpdate() {
        if (rope.segments.Count == 0) {
            return;
        }
        // Creates the drawer and hooks up its mesh if none exists yet, so drawing does not rely on
        // Start having already run.
        if (lineDrawer == null) {
            lineDrawer = new LineDrawer(transform);
            GetComponent<MeshFilter>().sharedMesh = lineDrawer.Mesh;
        }
        Transform trans = transform;

        lineDrawer.uvStart = uvStart + randomStart;
        lineDrawer.uvScaler = 0f;
        lineDrawer.width = GetWidth(0);
		lineDrawer.color = ScaleColorAlpha(startColor);
        lineDrawer.fillUVrect = ropeUVrect;
        lineDrawer.Begin();
        lineDrawer.StartNewLine(trans.InverseTransformPoint(rope.segments[0].Position));
        for (int i=1; i<rope.segments.Count; i++) {
            Rope.RopeSegment s = rope.segments[i];
            // Progress runs from 1/(Count-1) up to 1, so with 5 segments i=2 gives 0.5; with a
            // single segment the loop never runs, so there is no division by zero.
            float prog = (float) i / (rope.segments.Count-1);
            lineDrawer.width = GetWidth(prog);

            // Uses the previous segment's spring length, so a segment stretched to twice the
            // rope's SpringLength gets twice the UV advance.
            lineDrawer.uvDeltaPerSegment = uvPerSegment * (rope.segments[i-1].springLength / rope.SpringLength);

			lineDrawer.color = ScaleColorAlpha(Color32.Lerp(startColor, endColor, prog));

            lineDrawer.AddPoint(trans.InverseTransformPoint(s.Position), true);
        }
        lineDrawer.Finish();
    }

    public override void OnCut(RopeRenderer newRenderer, float cutRatio) {
        base.OnCut(newRenderer, cutRatio);
        var advancedRenderer = newRenderer as AdvancedRopeRenderer;
        // This piece's new end color is the gradient value at the cut, so white to black cut at
        // 0.25 ends at a light gray, and the new renderer starts from that same gray.
        endColor = Color32.Lerp(startColor, endColor, cutRatio);
        advancedRenderer.startColor = endColor;
    }
}
