using System;
using UnityEngine;
using Xunit;
using static Setup;

// The credits scene on the example's layout: text blocks come in one by one over the planet; a swipe slices one.
public class CreditsTests
{
	static CreditsController Credits()
	{
		Boot();
		CreditsController.Load(false);
		EngineHost.Frame();
		return UnityEngine.Object.FindObjectOfType<CreditsController>();
	}

	static SplitMesh[] Pieces()
	{
		return Array.FindAll(UnityEngine.Object.FindObjectsOfType<SplitMesh>(), m => m.meshRenderer.enabled);
	}

	// The first block shows at the centre; a swipe across it scores, its halves fly apart and fade; the next block swings in to the centre.
	[Fact]
	public void BlocksComeInOneByOneAndASwipeSlicesOne()
	{
		CreditsController credits = Credits();
		EngineHost.Run(1.5f);
		Assert.True(credits.stringBlocks[0].activeSelf);
		Assert.False(credits.stringBlocks[1].activeSelf);
		Assert.Equal(Vector3.zero, credits.stringBlocks[0].transform.position);

		Drag(new Vector2(0.5f, 3f), new Vector2(0.5f, -3f), Tick);
		EngineHost.Run(0.5f);
		SplitMesh[] pieces = Pieces();
		Assert.Equal(2, pieces.Length);
		Assert.True(pieces[0].GetComponent<Rigidbody>().velocity.x * pieces[1].GetComponent<Rigidbody>().velocity.x < 0f);
		Assert.True(credits.scoreText.gameObject.activeSelf);
		Assert.Equal("1", credits.scoreText.text);

		EngineHost.Run(4f);
		Assert.True(credits.stringBlocks[1].activeSelf);
		Assert.Null(credits.stringBlocks[1].transform.parent);
		Assert.Equal(0f, credits.stringBlocks[1].transform.position.magnitude, 3);
		Assert.Equal(2, Pieces().Length);
		EngineHost.Run(1.5f);
		Assert.Empty(Pieces());
		Assert.Equal("1", credits.scoreText.text);
		Assert.Empty(EngineHost.Errors);
	}

	// A block nobody cuts is cut for the player when its time is up, and that cut scores nothing.
	[Fact]
	public void UncutBlockIsCutAutomaticallyWithoutScore()
	{
		CreditsController credits = Credits();
		EngineHost.Run(3.9f);
		Assert.Empty(Pieces());
		EngineHost.Run(0.3f);

		Assert.Equal(2, Pieces().Length);
		Assert.False(credits.scoreText.gameObject.activeSelf);
		Assert.Empty(EngineHost.Errors);
	}
}
