using System.Collections.Generic;
using UnityEngine;
using Xunit;
using static Setup;

// Cutting, shifting and undoing, through SplitManager with its Splitter, Cutter, SplitAnimator,
// ShiftInputManager and InputSystem as the example's levels join them (Layouts.World); input goes through Input.Set*.
public class SplitTests
{
	SplitManager splitManager;
	SplittableMesh block;
	PolygonCollider2D blockCollider;

	// A 4x2 block centred on the origin, seen by the level camera 15 units in front of it.
	void BuildLevel()
	{
		Boot();
		EngineHost.Build(() => {
			splitManager = Layouts.World().splitManager;
			block = Layouts.Block("Block", new Rect(-2f, -1f, 4f, 2f));
			blockCollider = block.GetComponent<PolygonCollider2D>();
		});
		EngineHost.Frame();
	}

	static float Side(SplitData split, Vector2 p)
	{
		Vector2 d = split.end - split.start;
		return d.x * (p.y - split.start.y) - d.y * (p.x - split.start.x);
	}

	// Every vertex and collider point of the piece, placed as in the unshifted block, lies on the
	// given side of the line (points on it count for both).
	void AssertOnSide(SplitData split, SplittableMesh piece, bool right)
	{
		var points = new List<Vector2>();
		var verts = piece.GetCachedVertices();
		for (int i = 0; i < verts.length; i++) points.Add(block.xform.TransformPoint(verts.array[i]));
		Assert.True(piece.NumActivePhysics > 0);
		for (int p = 0; p < piece.NumActivePhysics; p++)
			foreach (Vector2 v in piece.GetPhysics(p)) points.Add(block.xform.TransformPoint(v));
		foreach (Vector2 v in points) Assert.True(right ? Side(split, v) > -1e-3f : Side(split, v) < 1e-3f);
		Assert.Contains(points, v => right ? Side(split, v) > 0.1f : Side(split, v) < -0.1f);
	}

	static float MeshArea(SplittableMesh piece)
	{
		var v = piece.GetCachedVertices().array;
		float area = 0;
		for (int t = 0; t < piece.cachedIndexCount; t += 3)
		{
			Vector2 a = v[piece.cachedIndices[t]], b = v[piece.cachedIndices[t + 1]], c = v[piece.cachedIndices[t + 2]];
			area += Mathf.Abs((b.x - a.x) * (c.y - a.y) - (b.y - a.y) * (c.x - a.x)) * 0.5f;
		}
		return area;
	}

	static float PhysicsArea(SplittableMesh piece)
	{
		float area = 0;
		for (int p = 0; p < piece.NumActivePhysics; p++)
			area += Util.GetPolygonArea(new FastValueList<Vector2>(piece.GetPhysics(p)));
		return area;
	}

	SplitMesh Piece(SplitData split, bool right)
	{
		foreach (SplitMesh piece in split.createdMeshes)
			if ((right ? split.rightList : split.leftList).Contains(piece.splittableMesh)) return piece;
		return null;
	}

	[Fact]
	public void SwipeAcrossMeshCutsItIntoTwoSidesThatMoveApart()
	{
		BuildLevel();
		Drag(new Vector2(0.5f, 3), new Vector2(0.5f, -3), Tick, Tick);
		EngineHost.Run(0.5f);

		Assert.Equal(1, splitManager.NumSplits);
		SplitData split = splitManager.CurrentSplit;
		Assert.Equal(2, split.createdMeshes.Count);
		Assert.False(block.enabled);
		Assert.False(block.meshRenderer.enabled);
		Assert.False(blockCollider.enabled);

		SplitMesh right = Piece(split, true), left = Piece(split, false);
		AssertOnSide(split, right.splittableMesh, true);
		AssertOnSide(split, left.splittableMesh, false);
		Assert.True(right.meshRenderer.enabled && left.meshRenderer.enabled);
		Assert.True(right.GetComponent<PolygonCollider2D>().enabled);

		// The right side went along +tangent, the left one the other way.
		Assert.True(Vector2.Dot(right.xform.position - block.xform.position, split.tangent) > 0.1f);
		Assert.True(Vector2.Dot(left.xform.position - block.xform.position, split.tangent) < -0.1f);
		Assert.Empty(EngineHost.Errors);
	}

	[Fact]
	public void DragShiftsSplitAndTapUndoRestoresMesh()
	{
		BuildLevel();
		Drag(new Vector2(0.5f, 3), new Vector2(0.5f, -3), Tick, Tick);
		EngineHost.Run(0.5f);
		SplitData split = splitManager.CurrentSplit;
		SplitMesh right = Piece(split, true), left = Piece(split, false);
		float gapBefore = right.xform.position.y - left.xform.position.y;

		// Dragging on the right side along the line slides the halves against each other.
		Drag(new Vector2(1.5f, -1f), new Vector2(1.5f, 1f), -1, Tick);
		EngineHost.Run(0.2f);
		Assert.True(split.IsUsed);
		Assert.True(split.ShiftDistance > 1f);
		Assert.True(Mathf.Abs(right.xform.position.y - left.xform.position.y - gapBefore) > 1f);
		Input.SetMouseButton(0, false);
		EngineHost.Run(1.5f);
		Assert.True(split.locked);
		Assert.Equal(1, splitManager.NumSplits);

		// A quick tap undoes the split.
		Input.SetMouseButton(0, true);
		EngineHost.Frame();
		Input.SetMouseButton(0, false);
		EngineHost.Run(1.5f);

		Assert.Equal(0, splitManager.NumSplits);
		Assert.True(block.enabled && block.meshRenderer.enabled && blockCollider.enabled);
		Assert.Equal(Vector3.zero, block.xform.position);
		Assert.Equal(4, blockCollider.GetPath(0).Length);
		Assert.False(right.meshRenderer.enabled || left.meshRenderer.enabled);
		Assert.False(right.GetComponent<PolygonCollider2D>().enabled);
		Assert.Same(block, Assert.Single(SplittableMesh.meshList));
		Assert.Empty(EngineHost.Errors);
	}

	[Fact]
	public void CutPiecesAddUpToTheOriginal()
	{
		BuildLevel();
		splitManager.Split(new Vector2(-3, -2), new Vector2(2.5f, 3));
		SplitData split = splitManager.CurrentSplit;
		SplittableMesh right = Piece(split, true).splittableMesh, left = Piece(split, false).splittableMesh;

		Assert.Equal(8f, MeshArea(right) + MeshArea(left), 3);
		Assert.Equal(8f, PhysicsArea(right) + PhysicsArea(left), 3);
		Assert.True(MeshArea(right) > 1f && MeshArea(left) > 1f);
	}

	[Fact]
	public void SplitPositionMapsBackToUnsplitPosition()
	{
		BuildLevel();
		splitManager.Split(new Vector2(0.5f, 3), new Vector2(0.5f, -3));
		SplitData split = splitManager.CurrentSplit;
		splitManager.input.PerformShift(split, true, new Vector2(0, 1.5f), Vector2.zero);
		splitManager.input.PerformShift(split, false, new Vector2(0, -1.5f), Vector2.zero);

		var right = new Vector3(3, 1, 0);
		var left = new Vector3(-2, -0.5f, 0);
		Assert.Equal(right + (Vector3)split.rightOffset, splitManager.GetSplitPosition(right));
		Assert.Equal(left + (Vector3)split.leftOffset, splitManager.GetSplitPosition(left));
		Assert.True(Vector3.Distance(right, splitManager.GetUnsplitPosition(splitManager.GetSplitPosition(right))) < 1e-4f);
		Assert.True(Vector3.Distance(left, splitManager.GetUnsplitPosition(splitManager.GetSplitPosition(left))) < 1e-4f);

		// A piece's vertex sits where the mapping puts the block's vertex.
		SplitMesh piece = Piece(split, true);
		Vector3 corner = new Vector3(2, 1, 0);
		Assert.True(Vector3.Distance(piece.xform.TransformPoint(corner), splitManager.GetSplitPosition(block.xform.TransformPoint(corner))) < 1e-4f);
	}

	[Fact]
	public void UnusedSplitIsReplacedAtTheLimitAndUsedOneBlocksNewSwipes()
	{
		BuildLevel();
		splitManager.maxSplits = 1;
		splitManager.Split(new Vector2(0.5f, 3), new Vector2(0.5f, -3));
		EngineHost.Run(0.5f);

		Assert.True(splitManager.CanSplit);
		splitManager.Split(new Vector2(-1, 3), new Vector2(-1, -3));
		SplitData split = splitManager.CurrentSplit;
		Assert.Equal(1, splitManager.NumSplits);
		Assert.Equal(-1f, split.start.x, 2);
		// The first split's pieces went back to the pool: only the block and the new pieces are left.
		Assert.Equal(3, SplittableMesh.meshList.Count);
		AssertOnSide(split, Piece(split, true).splittableMesh, true);
		AssertOnSide(split, Piece(split, false).splittableMesh, false);
		EngineHost.Run(0.5f);

		// Shifting uses (and locks) the split; at the limit a new swipe then cuts nothing.
		Drag(new Vector2(1.5f, -1f), new Vector2(1.5f, 1f), Tick, Tick);
		EngineHost.Run(1.5f);
		Assert.True(split.IsUsed && split.locked);
		Assert.False(splitManager.CanSplit);
		Drag(new Vector2(1, 3), new Vector2(1, -3), Tick, Tick);
		EngineHost.Run(0.5f);
		Assert.Equal(1, splitManager.NumSplits);
		Assert.Equal(-1f, splitManager.CurrentSplit.start.x, 2);
		Assert.Empty(EngineHost.Errors);
	}

	[Fact]
	public void SwipeMissingEveryMeshCutsNothing()
	{
		BuildLevel();
		Drag(new Vector2(5, 3), new Vector2(5, -3), Tick, Tick);
		EngineHost.Run(0.5f);

		SplitData split = splitManager.CurrentSplit;
		Assert.Equal(1, splitManager.NumSplits);
		Assert.Empty(split.createdMeshes);
		Assert.True(block.enabled && block.meshRenderer.enabled);
		Assert.Contains(block, split.leftList);
		Assert.Equal((Vector3)split.leftOffset, block.xform.position);
	}

	// An input system given no split manager takes a swipe and a tap, and cuts nothing.
	[Fact]
	public void InputWithoutASplitManagerTakesASwipeAndATap()
	{
		GameController game = World(() => Object.FindObjectOfType<InputSystem>().splitManager = null);
		Drag(new Vector2(0.5f, 3), new Vector2(0.5f, -3), Tick, Tick);
		Drag(Vector2.zero, Vector2.zero, 0.5f, Tick);
		Assert.Equal(0, game.splitManager.NumSplits);
		Assert.Empty(EngineHost.Errors);
	}

	// With two-touch splitting, a second finger goes down while the first cuts (or shifts a cut), the first lifts, then
	// the second: the gesture ends, the cut running from where the first finger lifted.
	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void FirstFingerLiftingHandsTheGestureToTheSecond(bool shift)
	{
		BuildLevel();
		if (shift) Drag(new Vector2(0.5f, 3), new Vector2(0.5f, -3), 1f, Tick);
		Camera cam = GameController.instance.gameCamera;
		Vector2 liftPoint = new Vector2(-0.5f, shift ? 1f : -3f);
		Vector2 a = cam.WorldToScreenPoint(shift ? new Vector3(1.5f, -1f) : new Vector3(-0.5f, 3f));
		Vector2 lift = cam.WorldToScreenPoint(liftPoint), b = cam.WorldToScreenPoint(new Vector3(3f, 3f));
		Globals.instance.twoTouchSplitting = true;
		try {
			for (int i = 0; i <= 10; i++) {
				Input.SetTouches(new Touch { position = Vector2.Lerp(a, lift, i / 10f), phase = i == 0 ? TouchPhase.Began : TouchPhase.Moved });
				EngineHost.Frame();
			}
			EngineHost.Run(0.5f);
			Input.SetTouches(new Touch { position = lift, phase = TouchPhase.Moved }, new Touch { fingerId = 1, position = b, phase = TouchPhase.Began });
			EngineHost.Run(0.5f);
			Input.SetTouches(new Touch { position = lift, phase = TouchPhase.Ended }, new Touch { fingerId = 1, position = b, phase = TouchPhase.Moved });
			EngineHost.Frame();
			Input.SetTouches(new Touch { fingerId = 1, position = b, phase = TouchPhase.Ended });
			EngineHost.Frame();
			Input.SetTouches();
			EngineHost.Run(1f);
		}
		finally { Globals.instance.twoTouchSplitting = false; }
		Assert.Null(GameController.instance.inputSystem.CurrentState);
		Assert.False(splitManager.input.IsShifting);
		SplitData split = splitManager.CurrentSplit;
		Assert.Equal(1, splitManager.NumSplits);
		if (!shift) Assert.True(Mathf.Min(Vector2.Distance(split.start, liftPoint), Vector2.Distance(split.end, liftPoint)) < 0.01f);
		Assert.Empty(EngineHost.Errors);
	}
}
