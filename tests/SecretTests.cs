using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;
using static Setup;

// Hidden pictures, the artifact ending and achievements, in the shared level.
public class SecretTests
{
	// A piece of the picture: a mesh drawn in picture space at x0..x0+2, y 3..5, moved by offset, with its anchor
	// at the mesh's middle.
	static SecretObjectPiece Piece(Transform secret, float x0, Vector3 offset)
	{
		SplittableMesh mesh = Layouts.Block("Piece", new Rect(x0, 3f, 2f, 2f), offset, secret);
		mesh.GetComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null);
		Layouts.Make<WorldObject>("Anchor", mesh.transform).transform.localPosition = new Vector3(x0 + 1f, 4f);
		return mesh.gameObject.AddComponent<SecretObjectPiece>();
	}

	// The picture's right piece sits 2 units low, across the cut at x = 0.5 from its left piece; cutting there
	// and sliding the right side up 2 puts it together: the full picture shows in place of the pieces, flies
	// off with the camera and is gone.
	[Fact]
	public void CutAndSlideTheSecretPiecesTogetherRevealsThePicture()
	{
		Load();
		GameObject picture = null;
		SecretObjectPiece left = null, right = null;
		EngineHost.Build(() => {
			var shading = Layouts.Make<TerrainShaderReplacement>("TerrainShading");
			shading.terrainShader = Layouts.Make<TerrainShader>("TerrainShader");
			shading.overlay = Layouts.Make<TerrainShaderOverlay>("Overlay");
			shading.overlay.meshRenderer = shading.overlay.gameObject.AddComponent<MeshRenderer>();
			shading.overlay.gameObject.AddComponent<SplittableMesh>();
			shading.customObjectList = new List<GameObject>();
			var secret = Layouts.Make<SecretObject>("Secret");
			picture = Layouts.Make<MeshRenderer>("Picture", secret.transform).gameObject;
			picture.GetComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null);
			secret.originalObject = picture;
			left = Piece(secret.transform, -2f, Vector3.zero);
			right = Piece(secret.transform, 1f, new Vector3(0f, -2f));
		});
		EngineHost.Run(4f);
		Assert.False(picture.activeSelf);
		Assert.InRange(right.HintValue, 0.01f, 0.99f);

		Drag(new Vector2(0.5f, 7f), new Vector2(0.5f, -8f));
		Drag(new Vector2(5f, -6f), new Vector2(5f, -4f));
		Assert.True(picture.activeSelf);
		Assert.False(left.smesh.IsVisible);
		Assert.False(right.smesh.IsVisible);
		EngineHost.Run(5f);
		Assert.True(picture == null);
		Assert.Empty(EngineHost.Errors);
	}

	static PowerWire Wire(string name)
	{
		var rope = Layouts.Make<Rope>(name);
		rope.gameObject.AddComponent<WorldObject>();
		rope.settings = SoftSettings();
		rope.numSegments = 10;
		var wire = rope.gameObject.AddComponent<PowerWire>();
		wire.rope = rope;
		wire.poweredByDefault = false;
		return wire;
	}

	static ArtifactChunk Chunk(string name, Vector3 move)
	{
		var chunk = Layouts.Make<ArtifactChunk>(name);
		chunk.shaker = chunk.gameObject.AddComponent<Shaker>();
		chunk.moveOffset = move;
		chunk.moveTween = new TweenSettings { duration = 1f };
		return chunk;
	}

	// The snap manager's one step, of one snap line, as its scene data lists it.
	static void SnapOrder(AutoSnapLineManager snap, AutoSnapLine line)
	{
		Type orderType = typeof(AutoSnapLineManager).GetNestedType("SnapLineOrder", BindingFlags.NonPublic);
		object order = Activator.CreateInstance(orderType);
		orderType.GetField("lines").SetValue(order, new List<AutoSnapLine> { line });
		var orders = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(orderType));
		orders.Add(order);
		typeof(AutoSnapLineManager).GetField("snapOrder", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(snap, orders);
		typeof(AutoSnapLineManager).GetField("alignSounds", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(snap, new List<TatSound>());
	}

	// The artifact is aligned by a cut on its snap line (x = 0.5, y -6..-4) slid 2 units: its first wire lights,
	// the whole artifact fades in over the pieces, its separators slide out to free the critter inside, which
	// wakes and leaves with the ship, the separators close again and the level is won. The critter hidden in the
	// piece doesn't hold back the slide.
	[Fact]
	public void AligningTheArtifactFreesItsCritterAndWinsTheLevel()
	{
		Load();
		ArtifactController artifact = null;
		EngineHost.Build(() => {
			var snap = Layouts.Make<AutoSnapLineManager>("SnapManager");
			var line = Layouts.Make<AutoSnapLine>("SnapLine");
			line.transform.position = new Vector3(0.5f, -6f);
			line.endPoint = Layouts.Empty("SnapEnd", null, new Vector3(0.5f, -4f));
			line.useRightShift = false;
			snap.snapLines.Add(line);
			SnapOrder(snap, line);
			artifact = Layouts.Make<ArtifactController>("Artifact");
			artifact.snapManager = snap;
			artifact.splitObjects = new List<SplittableMesh> { Layouts.Block("ArtifactPiece", new Rect(-1f, 2f, 3f, 2f)) };
			artifact.originalObject = Layouts.Make<SimpleQuad>("WholeArtifact");
			artifact.originalObject.gameObject.AddComponent<MeshRenderer>();
			artifact.originalObjectShaker = artifact.originalObject.gameObject.AddComponent<Shaker>();
			artifact.originalObject.gameObject.SetActive(false);
			artifact.separatorContainer = Layouts.Empty("Separators").gameObject;
			artifact.topLeftWire = Wire("TopLeftWire");
			artifact.topRightWire = Wire("TopRightWire");
			artifact.bottomWire = Wire("BottomWire");
			artifact.wires = new List<PowerWire> { artifact.topLeftWire };
			artifact.topLeftChunk = Chunk("TopLeft", new Vector3(-2f, 2f));
			artifact.topRightChunk = Chunk("TopRight", new Vector3(2f, 2f));
			artifact.bottomChunk = Chunk("Bottom", new Vector3(0f, -2f));
			WalkyDude dude = artifact.critter = NewCritter(new Vector3(0f, 3f));
			dude.brent.skeletonData.AddAnimation("idle_sit", 0.5f).AddAnimation("blink", 0.2f);
			dude.blink = dude.gameObject.AddComponent<CritterBlink>();
			dude.blink.spineAnim = dude.brent;
		});
		EngineHost.Run(4f);
		Assert.False(artifact.critter.gameObject.activeSelf);

		Drag(new Vector2(0.5f, 7f), new Vector2(0.5f, -8f));
		Drag(new Vector2(5f, -6f), new Vector2(5f, -4f), -1f);
		Assert.True(GameController.instance.splitManager.GetSplit(0).ShiftDistance > 2f);
		Input.SetMouseButton(0, false);
		EngineHost.Run(1f);
		Assert.True(artifact.topLeftWire.poweredByDefault);
		Assert.True(artifact.originalObject.gameObject.activeSelf);
		Assert.False(GameController.instance.inputSystem.inputEnabled);
		EngineHost.Run(7f);
		Assert.True(artifact.aligned);
		Assert.True(artifact.critter.gameObject.activeSelf);
		Assert.InRange(Vector3.Distance(new Vector3(-2f, 2f), artifact.topLeftChunk.transform.position), 0f, 0.05f);
		Assert.False(GameModel.instance.HasCompletedLevel("F1"));
		EngineHost.Run(7f);

		Assert.InRange(artifact.topLeftChunk.transform.position.magnitude, 0f, 0.05f);
		Assert.True(GameModel.instance.HasCompletedLevel("F1"));
		Assert.Empty(EngineHost.Errors);
	}

	// Completing a level of a planet with an achievement reports its progress, which is dropped with a log line
	// while no player is signed in and recorded for a signed-in one; planets without one report nothing.
	[Fact]
	public void PlanetAchievementsReportOnlyForTheirPlanets()
	{
		Load();
		TextWriter console = Console.Out;
		foreach (PlanetData planet in Globals.instance.planetData) {
			var log = new StringWriter();
			Console.SetOut(log);
			try { GameModel.instance.CompleteLevel(planet.levelIDs[0]); }
			finally { Console.SetOut(console); }
			Assert.Equal(planet.hasAchievement, log.ToString().Contains("Achievement failed. localUser not authenticated."));
		}
		Social.reported.Clear();
		NativeServices.signedIn = true;
		try {
			foreach (PlanetData planet in Globals.instance.planetData) GameModel.instance.CompleteLevel(planet.levelIDs[1]);
		} finally { NativeServices.signedIn = false; }
		Assert.Equal(Globals.instance.planetData.FindAll(p => p.hasAchievement).Count, Social.reported.Count);
		Assert.All(Social.reported.Values, v => Assert.InRange(v, 1.0, 100.0));
	}
}
