using System.Collections.Generic;
using UnityEngine;
using Xunit;
using static Setup;

// Generated meshes, lines and screen effects: the shapes their builders leave in the engine's Mesh / LineRenderer data.
public class GeometryTests
{
	static T Make<T>(string name) where T : Component
	{
		var c = Layouts.Make<T>(name);
		if (c.GetComponent<MeshFilter>() == null) c.gameObject.AddComponent<MeshFilter>();
		return c;
	}

	// Triangles that span an area and the vertices they use (builders pad their arrays with unused entries).
	static (int, int) Used(Mesh m)
	{
		int[] t = m.triangles;
		var used = new HashSet<int>();
		int n = 0;
		for (int i = 0; i < t.Length; i += 3)
			if (t[i] != t[i + 1] && t[i + 1] != t[i + 2] && t[i] != t[i + 2]) { n++; used.UnionWith(new[] { t[i], t[i + 1], t[i + 2] }); }
		return (used.Count, n);
	}

	static void AssertShape(GameObject go, int vertices, int triangles, Vector3 center, Vector3 size)
	{
		Mesh m = go.GetComponent<MeshFilter>().sharedMesh;
		m.RecalculateBounds();
		Assert.Equal((vertices, triangles), Used(m));
		Assert.True((m.bounds.center - center).magnitude < 1e-4f && (m.bounds.size - size).magnitude < 1e-4f, go.name + " " + m.bounds.size);
	}

	[Fact]
	public void MeshGeneratorsBuildTheirShapes()
	{
		Boot();
		CircleGeometryGenerator fan = null, ring = null;
		TornEdgeGeometry edge = null;
		TerrainShaderOverlay frame = null;
		EngineHost.Build(() => {
			fan = Make<CircleGeometryGenerator>("Fan");
			fan.numPoints = 8;
			fan.radius = 2f;
			fan.boxProjectUVcoords = fan.generateUV2 = true;
			fan.textureRect = new UVRect(0.2f, 0.2f, 0.6f, 0.6f);
			fan.textureRect2 = new UVRect(0f, 0f, 1f, 1f);
			ring = Make<CircleGeometryGenerator>("Ring");
			ring.numPoints = 8;
			ring.innerRadius = 1f;
			ring.radius = 2f;
			ring.loop = false;
			ring.outerEdgeAA = 0.5f;
			ring.innerEdgeAA = 0.5f;
			edge = Make<TornEdgeGeometry>("Edge");
			edge.dimensions = new Vector2(4f, 2f);
			edge.texSize = new Vector2(4f, 2f);
			edge.alphaTopExtend = 1f;
			edge.uvRect = new UVRect(0f, 0.5f, 1f, 0.5f);
			frame = Make<TerrainShaderOverlay>("Frame");
			frame.meshRenderer = frame.gameObject.AddComponent<MeshRenderer>();
			frame.baseMaterial = new Material(Shader.Find("overlay"));
		});
		EngineHost.Frame();
		fan.Generate();
		ring.Generate();
		var tex = new Texture2D(8, 8);
		frame.Regenerate(2f, 1f, 3f, 2f, tex);

		// An 8-point fan of radius 2; an open ring from 1 to 2 (7 quads) with 0.5 soft rims out and in (8 quads each).
		AssertShape(fan.gameObject, 9, 8, Vector3.zero, new Vector3(4f, 4f));
		AssertShape(ring.gameObject, 52, 46, Vector3.zero, new Vector3(5f, 5f));
		// The fan's centre maps to the middle of each texture rect, its first rim point (2, 0) to the right edge.
		Mesh fanMesh = fan.GetComponent<MeshFilter>().sharedMesh;
		Assert.Equal(new Vector2(0.5f, 0.5f), fanMesh.uv[0]);
		Assert.Equal(new[] { new Vector2(0.5f, 0.5f), new Vector2(1f, 0.5f) }, fanMesh.uv2[..2]);
		// A 4x2 strip centred on its anchor with a 1-unit fade above, v running up the rect's upper half; a new width rebuilds it at the frame's end.
		AssertShape(edge.gameObject, 6, 4, new Vector3(0f, 0.5f), new Vector3(4f, 3f));
		float[] v = System.Array.ConvertAll(edge.GetComponent<MeshFilter>().sharedMesh.uv[..6], uv => uv.y);
		Assert.Equal(new[] { 0.5f, 0.5f, 1f, 1f, 1.25f, 1.25f }, v);
		edge.Dimensions = new Vector2(6f, 2f);
		EngineHost.Frame();
		AssertShape(edge.gameObject, 6, 4, new Vector3(0f, 0.5f), new Vector3(6f, 3f));
		// A nine-slice frame of 3x3 cells, 6x4 overall, with the texture on its own material.
		AssertShape(frame.gameObject, 16, 18, Vector3.zero, new Vector3(6f, 4f));
		Assert.Same(tex, frame.meshRenderer.sharedMaterial.mainTexture);
		Assert.NotSame(frame.baseMaterial, frame.meshRenderer.sharedMaterial);
		Assert.Empty(EngineHost.Errors);
	}

	[Fact]
	public void LineBuildersTraceTheirShapes()
	{
		DashedLineCube cube = null;
		ElectricityVisuals power = null;
		World(() => {
			cube = Layouts.Make<DashedLineCube>("Cube");
			cube.sizeCube = Layouts.Empty("Size", cube.transform);
			cube.sizeCube.localScale = new Vector3(2f, 1f, 4f);
			cube.floorLineRenderer = Layouts.Make<LineRenderer>("Floor", cube.transform);
			cube.floorLineRenderer.positionCount = 4;
			cube.leftWire = Layouts.Make<LineRenderer>("LeftWire", cube.transform);
			cube.rightWire = Layouts.Make<LineRenderer>("RightWire", cube.transform);
			cube.mat = new Material(Shader.Find("dashes"));
			var rope = Layouts.Make<Rope>("Rope");
			rope.oppositeAnchor = Layouts.Empty("End", null, new Vector3(4f, 0f));
			rope.settings = SoftSettings();
			rope.settings.gravity = Vector2.zero;
			power = Make<ElectricityVisuals>("Power");
			power.gameObject.AddComponent<MeshRenderer>();
			power.rope = rope;
			power.useWirePower = false;
			power.drawEnd = 0.5f;
			power.lineWidth = 0.1f;
		});
		EngineHost.Frame();

		// A 2x1x4 box: twelve edges (28 units), dashes repeating every 0.1 along each, the floor outline under it, wires on top.
		float length = 0f;
		foreach (LineRenderer l in cube.lineRenderers) length += (l.GetPosition(1) - l.GetPosition(0)).magnitude;
		Assert.Equal(12, cube.lineRenderers.Length);
		Assert.Equal(28f, length, 3);
		Assert.Equal(new Vector2(20f, 1f), cube.lineRenderers[0].sharedMaterial.mainTextureScale);
		Assert.Equal(new Vector3(1f, -0.5f, 2f), cube.floorLineRenderer.GetPosition(2));
		Assert.Equal(new Vector3(0.5f, 0.5f), cube.rightWire.transform.localPosition);
		// The power line: a 0.2-wide ribbon of 5 points along the first half of the 4-unit wire.
		Mesh m = power.GetComponent<MeshFilter>().sharedMesh;
		m.RecalculateBounds();
		Assert.Equal((10, 8), Used(m));
		Assert.True((m.bounds.center - new Vector3(1f, 0f)).magnitude < 1e-3f && (m.bounds.size - new Vector3(2f, 0.2f)).magnitude < 1e-3f);
		// The hull of a 2x2 square's corners, edge midpoints and inner points is its four corners.
		var hull = new List<Vector2>();
		ConvexHullGenerator.Compute(new List<Vector2> { new Vector2(0f, 0f), new Vector2(1f, 1f), new Vector2(2f, 0f), new Vector2(1f, 0f), new Vector2(2f, 2f), new Vector2(0f, 2f), new Vector2(1.5f, 0.5f) }, hull);
		Assert.Equal(new[] { new Vector2(0f, 0f), new Vector2(0f, 2f), new Vector2(2f, 2f), new Vector2(2f, 0f) }, hull);
		// A finely cut round outline of 1200 points keeps them all; a long point list becomes an array of its own length.
		var round = new List<Vector2>();
		for (int i = 0; i < 1200; i++) round.Add(new Vector2(Mathf.Cos(i * 0.3f * Mathf.Deg2Rad), Mathf.Sin(i * 0.3f * Mathf.Deg2Rad)) * 10f);
		hull.Clear();
		ConvexHullGenerator.Compute(round, hull);
		Assert.Equal(1200, hull.Count);
		var points = new FastValueList<Vector2>(round.GetRange(0, 200));
		points.Add(Vector2.one);
		Assert.Equal(points, ArrayConversionUtil.FastListToArrayTEMP(points));
		Assert.Empty(EngineHost.Errors);
	}

	// Two 2x2 plants standing on y = 0 above a flat cut that slides them sideways: both bend their tops, never their bases.
	[Fact]
	public void WobblersBendTheTopsOfShiftedMeshes()
	{
		SplittableMesh plant = null, grass = null;
		World(() => {
			GameModel.instance.BatterySaver = false;
			var cutter = Layouts.Make<TestCutter>("Cutter");
			cutter.transform.position = new Vector3(-8f, -1f);
			cutter.target = Layouts.Empty("Target", null, new Vector3(8f, -1f));
			cutter.waitSeconds = 0.2f;
			cutter.shiftAmount = 0.1f;
			plant = Layouts.Block("Plant", new Rect(-1f, 0f, 2f, 2f), new Vector3(-3f, 0f));
			var wobbler = plant.gameObject.AddComponent<Wobbler>();
			wobbler.splittableMesh = plant;
			wobbler.angleScaler = 10f;
			grass = Layouts.Block("Grass", new Rect(-1f, 0f, 2f, 2f), new Vector3(3f, 0f));
			var advanced = grass.gameObject.AddComponent<WobblerAdvanced>();
			advanced.splittableMesh = grass;
			advanced.angleScaler = 10f;
		});
		Vector3[] rest = plant.meshFilter.sharedMesh.vertices;
		EngineHost.Run(0.15f);
		Assert.Equal(rest, plant.meshFilter.sharedMesh.vertices);
		Assert.Equal(rest, grass.meshFilter.sharedMesh.vertices);
		EngineHost.Run(0.35f);

		foreach (SplittableMesh m in new[] { plant, grass }) {
			Vector3[] v = m.meshFilter.sharedMesh.vertices;
			Assert.Equal(new[] { rest[0], rest[3] }, new[] { v[0], v[3] });
			Assert.True(v[1].x < -1.005f && v[2].x < 0.995f, m.name + " " + v[1]);
			Assert.Equal(rest[1].magnitude, v[1].magnitude, 3);
		}
		Assert.Empty(EngineHost.Errors);
	}

	// The transition card is sized to the view plus padding, enters from above, sits centred while the scene swaps, leaves below.
	[Fact]
	public void TransitionCardCoversTheViewWhileTheSceneSwaps()
	{
		Boot();
		TransitionCard.isRunning = false;
		TransitionCard card = null;
		Vector3 atLoad = Vector3.one;
		TransitionCard.Basic(() => atLoad = card.card.localPosition);
		card = Object.FindObjectOfType<TransitionCard>();
		EngineHost.Frame();
		Vector2 size = card.background.Scale;
		float h = size.y - card.sizePadding;
		Assert.Equal(1920f / 1080f, (size.x - card.sizePadding) / h, 3);
		Mesh quad = card.background.GetComponent<MeshFilter>().sharedMesh;
		quad.RecalculateBounds();
		Assert.Equal(new Vector3(size.x, size.y), quad.bounds.size);
		Assert.Equal(h / 2f + card.sizePadding / 2f, card.topShadow.transform.localPosition.y, 4);
		Assert.False(card.leftShadow.gameObject.activeSelf);
		EngineHost.Run(1f);

		Assert.Equal(Vector3.zero, atLoad);
		Assert.Equal(-(h + card.sizePadding + card.panOffset), card.card.localPosition.y, 3);
		Assert.False(card.transitionCamera.enabled);
		Assert.False(TransitionCard.isRunning);
		Assert.Empty(EngineHost.Errors);
	}

	// Cinematic bars slide in from the UI camera's top and bottom edges and back out, then hide; swipe text bobs its letters in a wave.
	[Fact]
	public void BarsSlideAndSwipeTextWaves()
	{
		CinematicBars bars = null;
		SwipeTextAnimation swipe = null;
		World(() => {
			bars = Layouts.Make<CinematicBars>("Bars");
			bars.topBar = Layouts.Empty("Top", bars.transform);
			bars.bottomBar = Layouts.Empty("Bottom", bars.transform);
			bars.activateTween = bars.deactivateTween = new SuperSimpleTweenSettings(0.5f, GoEaseType.Linear);
			swipe = Layouts.Make<SwipeTextAnimation>("Swipe");
			swipe.text = swipe.gameObject.AddComponent<tk2dTextMesh>();
			swipe.text.text = "SWIPE";
			swipe.outCurve = swipe.inCurve = new AnimationCurve(new Keyframe(0f, 0f, 1f, 1f), new Keyframe(1f, 1f, 1f, 1f));
			swipe.offetPerChar = 0.3f;
			swipe.offsetAmount = 2f;
			swipe.stopDoinIt = true;
		});
		swipe.ForceUpdate();
		float[] wave = { 0f, 0.4f, -1.2f, 0f, 0f };
		for (int i = 0; i < wave.Length; i++) Assert.Equal(wave[i], swipe.text.characterOffsets[i].y, 3);
		Assert.Equal(new Vector3(0f, 105.4f), bars.topBar.position);
		Assert.Equal(new Vector3(0f, 94.6f), bars.bottomBar.position);
		bars.Activate(true);
		EngineHost.Run(0.6f);
		Assert.Equal(new Vector3(0f, 104.4f), bars.topBar.position);
		Assert.Equal(new Vector3(0f, 95.6f), bars.bottomBar.position);
		bars.Activate(false);
		EngineHost.Run(0.6f);
		Assert.Equal(new Vector3(0f, 105.4f), bars.topBar.position);
		Assert.False(bars.gameObject.activeSelf);
		Assert.False(swipe.enabled);
		Assert.Empty(EngineHost.Errors);
	}

	// Shaded terrain gets its own material carrying the shading texture and a second UV set spanning the shader's area.
	[Fact]
	public void TerrainShadingMapsTerrainIntoTheShadingArea()
	{
		SplittableMesh ground = null;
		Material baseMat = new Material(Shader.Find("terrain"));
		baseMat.SetTexture("_ShadingTex", null);
		var shading = new Texture2D(64, 64);
		World(() => {
			var shader = Layouts.Make<TerrainShader>("Shader");
			shader.width = 10f;
			shader.height = 5f;
			var replacement = Layouts.Make<TerrainShaderReplacement>("Replacement");
			replacement.terrainShader = shader;
			replacement.texture = shading;
			replacement.overlay = Layouts.Block("Overlay", new Rect(-1f, -1f, 2f, 2f)).gameObject.AddComponent<TerrainShaderOverlay>();
			replacement.overlay.meshRenderer = replacement.overlay.GetComponent<MeshRenderer>();
			ground = Layouts.Block("Ground", new Rect(-2f, -1f, 4f, 2f), new Vector3(5f, 0f));
			ground.GetComponent<MeshRenderer>().sharedMaterial = baseMat;
			replacement.customObjectList = new List<GameObject> { ground.gameObject };
		});
		EngineHost.Frame();
		Material mat = ground.GetComponent<MeshRenderer>().sharedMaterial;
		Assert.NotSame(baseMat, mat);
		Assert.Same(shading, mat.GetTexture("_ShadingTex"));
		Assert.Null(baseMat.GetTexture("_ShadingTex"));
		// The 4x2 ground at x = 5 within the 20x10 area centred on the origin.
		Vector2[] uv2 = ground.meshFilter.sharedMesh.uv2;
		Assert.Equal(new Vector2(0.65f, 0.4f), uv2[0]);
		Assert.Equal(new Vector2(0.85f, 0.6f), uv2[2]);
		Assert.Empty(EngineHost.Errors);
	}
}
