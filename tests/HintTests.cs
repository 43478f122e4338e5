using System;
using UnityEngine;
using Xunit;
using static Setup;

// A level hint in the shared level: its button, and the cut lines it draws from its markers.
public class HintTests
{
	// The shared level with its critter tracker, a hint button in the UI and a hint with one cut, from start down
	// to end, shown 5 s after the intro.
	static LevelHint PlayLevel(Vector3 start, Vector3 end)
	{
		Load();
		LevelHint hint = null;
		EngineHost.Build(() => {
			tk2dUIItem button = Layouts.Button("Hint", null, Layouts.UIRoot + new Vector3(5.3f, 4.8f), null, "");
			button.gameObject.AddComponent<CommonButton>().settings = ScriptableObject.CreateInstance<CommonButtonSettings>();
			button.gameObject.SetActive(false);
			GameController.instance.hintButton = button;
			hint = Layouts.Make<LevelHint>("LevelHint");
			Layouts.Empty("CutStart", hint.transform, start);
			Layouts.Empty("CutEnd", hint.transform, end);
			hint.revealTime = 5;
			hint.lineTween = new SuperSimpleTweenSettings(1f, GoEaseType.Linear);
			hint.hintLinePrefab = EngineHost.CreatePrefab("HintLine", go => {
				go.AddComponent<tk2dTiledSprite>().dimensions = new Vector2(20f, 50f);
				go.AddComponent<SplittableMesh>();
			});
		});
		return hint;
	}

	static tk2dTiledSprite Line => Array.Find(UnityEngine.Object.FindObjectsOfType<tk2dTiledSprite>(), s => s.name == "HintLine(Clone)");

	// The button shows once the reveal time has passed after the intro; a tap on it undoes the player's cut,
	// draws the hint's cut as a line that grows from its start marker to a whole number of tiles past its end
	// and fades away, and brings the button back.
	[Fact]
	public void HintButtonUndoesTheCutsAndDrawsTheHintLine()
	{
		LevelHint hint = PlayLevel(new Vector3(0.5f, 7f), new Vector3(0.5f, -8f));
		EngineHost.Run(4f);
		Drag(new Vector2(-5f, 7f), new Vector2(-5f, -8f));
		Assert.NotNull(GameController.instance.splitManager.CurrentSplit);
		tk2dUIItem button = GameController.instance.hintButton;
		Assert.False(button.gameObject.activeSelf);
		EngineHost.Run(4f);
		Assert.True(button.gameObject.activeSelf);

		Click(button);
		EngineHost.Run(2f);
		Assert.Null(GameController.instance.splitManager.CurrentSplit);
		tk2dTiledSprite line = Line;
		Assert.Equal(new Vector2(0.5f, 7f), (Vector2)line.transform.position);
		Assert.Equal(-1f, line.transform.up.y, 3);
		Assert.Equal(1500f, line.dimensions.y);
		Assert.False(button.enabled);
		EngineHost.Run(6f);
		Assert.True(Line == null);
		Assert.True(button.enabled);
		Assert.False(hint.running);
		Assert.Empty(EngineHost.Errors);
	}

	// A hint cut off screen takes the camera to it from the critter tracker, which gets it back afterwards.
	[Fact]
	public void HintOffScreenTakesTheCameraThereUntilItIsDrawn()
	{
		PlayLevel(new Vector3(30f, 2f), new Vector3(36f, -4f));
		EngineHost.Run(9f);
		Click(GameController.instance.hintButton);
		EngineHost.Run(1.5f);
		Assert.Equal(new Vector2(33f, -1f), (Vector2)GameController.instance.cameraController.xform.position);
		Assert.False(GameController.instance.critterTracker.enabled);
		EngineHost.Run(2f);
		Assert.NotNull(Line);
		Assert.True(GameController.instance.critterTracker.enabled);
		Assert.InRange(GameController.instance.cameraController.xform.position.x, 0f, 32f);
		Assert.Empty(EngineHost.Errors);
	}
}
