using System;
using UnityEngine;
using Xunit;
using static Setup;

// The game camera of the shared level, driven through InputSystem by touches and the scroll wheel
// under the control scheme Globals sets (two fingers pan and pinch), with the level's critter tracker.
public class CameraTests
{
	static CameraController Cam => GameController.instance.cameraController;

	static void PlayLevel(Action build = null)
	{
		Load();
		if (build != null) EngineHost.Build(build);
		EngineHost.Run(4f);
	}

	static Touch Finger(int id, Vector2 p, TouchPhase phase)
	{
		return new Touch { fingerId = id, position = p, phase = phase };
	}

	// Two fingers go down at a and b, move by move (pixels) and spread apart by spread over the given time, and lift
	// unless told to hold.
	static void TwoFingers(Vector2 a, Vector2 b, Vector2 move, float spread, float seconds, bool lift = true)
	{
		Input.SetTouches(Finger(0, a, TouchPhase.Began), Finger(1, b, TouchPhase.Began));
		EngineHost.Frame();
		Vector2 apart = (b - a).normalized * spread * 0.5f;
		for (float k = 1f / 60f / seconds, t = k; t < 1f + k / 2; t += k) {
			Input.SetTouches(Finger(0, a + move * t - apart * t, TouchPhase.Moved), Finger(1, b + move * t + apart * t, TouchPhase.Moved));
			EngineHost.Frame();
		}
		if (lift) Lift();
	}

	static void Lift()
	{
		Touch[] t = Input.touches;
		Input.SetTouches(Finger(0, t[0].position, TouchPhase.Ended), Finger(1, t[1].position, TouchPhase.Ended));
		EngineHost.Frame();
		Input.SetTouches();
	}

	static Vector3 CritterCenter()
	{
		Vector3 sum = Vector3.zero;
		foreach (WalkyDude c in ObjectRegistry.friendlyCritters) sum += c.xform.position;
		return sum / ObjectRegistry.friendlyCritters.Count;
	}

	// A slow two-finger drag moves the camera panScaler times the fingers' travel in the world and takes it from
	// the critter tracker, which shows the reset button; the wheel zooms within the FoV limits; the reset button
	// hides and hands the camera back to the tracker, which brings the critters back into view.
	[Fact]
	public void PanZoomAndResetBackToTheCritters()
	{
		PlayLevel();
		Assert.True(Cam.IsPointOnscreen(CritterCenter(), 0.25f));
		float x = Cam.xform.position.x;
		InputSystem input = GameController.instance.inputSystem;
		float world = (input.GetWorldPoint(new Vector3(1160f, 540f)) - input.GetWorldPoint(new Vector3(960f, 540f))).x;
		TwoFingers(new Vector2(800f, 540f), new Vector2(1120f, 540f), new Vector2(200f, 0f), 0f, 0.6f);
		Assert.Equal(x + world * Cam.panScaler, Cam.xform.position.x, 1);
		EngineHost.Run(1f);
		Assert.False(Cam.IsPointOnscreen(CritterCenter(), 0.25f));
		CameraButton button = GameController.instance.cameraButton;
		Assert.True(button.gameObject.activeSelf);

		Input.SetScroll(new Vector2(0f, -4f));
		EngineHost.Frame();
		Assert.Equal(56f, Cam.cam.fieldOfView, 3);
		Input.SetScroll(new Vector2(0f, -40f));
		EngineHost.Frame();
		Assert.Equal(Cam.minFoV, Cam.cam.fieldOfView);

		Click(button.UIItem);
		EngineHost.Run(1f);
		Assert.False(button.gameObject.activeSelf);
		EngineHost.Run(15f);
		Assert.True(Cam.IsPointOnscreen(CritterCenter(), 0.25f));
		Assert.Empty(EngineHost.Errors);
	}

	// An arrow key scrolls the camera off the critters; the tracker waits only while the view still glides, then
	// brings them back.
	[Fact]
	public void TrackerFollowsAgainOnceAKeyScrollSettles()
	{
		PlayLevel();
		Input.SetKey(KeyCode.RightArrow, true);
		EngineHost.Run(0.3f);
		Input.SetKey(KeyCode.RightArrow, false);
		EngineHost.Run(1f);
		Assert.False(Cam.IsPointOnscreen(CritterCenter(), 0.25f));
		EngineHost.Run(3f);
		Assert.True(Cam.IsPointOnscreen(CritterCenter(), 0.25f));
	}

	// Spreading the fingers widens the view about the point between them; past maxFoV the view gives only
	// logarithmically and springs back to the limit when the fingers lift.
	[Fact]
	public void PinchZoomsAboutTheFingersAndSpringsBackFromPastTheLimit()
	{
		PlayLevel();
		InputSystem input = GameController.instance.inputSystem;
		Vector2 center = new Vector2(600f, 700f);
		Vector3 anchor = input.GetWorldPoint(center);
		TwoFingers(center - new Vector2(100f, 0f), center + new Vector2(100f, 0f), Vector2.zero, 10f, 0.3f, false);
		EngineHost.Run(1f);
		Assert.Equal(70f, Cam.cam.fieldOfView, 3);
		Assert.InRange(Vector2.Distance(anchor, input.GetWorldPoint(center)), 0f, 0.02f);
		Lift();

		TwoFingers(center - new Vector2(100f, 0f), center + new Vector2(100f, 0f), Vector2.zero, 30f, 0.3f, false);
		EngineHost.Frame();
		Assert.Equal(Cam.maxFoV + Mathf.Log(21f, 1.5f), Cam.cam.fieldOfView, 3);
		Lift();
		EngineHost.Run(0.5f);
		Assert.Equal(Cam.maxFoV, Cam.cam.fieldOfView, 3);
		Assert.Empty(EngineHost.Errors);
	}

	// The camera's level rect holds the view inside it however far the fingers throw it.
	[Fact]
	public void PanStopsAtTheLevelBounds()
	{
		PlayLevel(() => {
			var bounds = Layouts.Make<CameraSmartBounds>("LevelBounds");
			bounds.gameObject.AddComponent<RectTransform>().sizeDelta = new Vector2(50f, 30f);
			GameController.instance.cameraController.constrainToLevelBounds = true;
		});
		TwoFingers(new Vector2(800f, 540f), new Vector2(1120f, 540f), new Vector2(700f, 0f), 0f, 0.6f);
		EngineHost.Run(3f);
		Assert.InRange(Cam.ScreenRect.xMax, 24.5f, 25.01f);
		Assert.Empty(EngineHost.Errors);
	}

	// Camera-bounds shapes, baked by the bounds query system from the layers it collects, keep the camera out;
	// a shape on another layer does not.
	[Fact]
	public void CameraBoundsShapeStopsThePanAndOtherLayersDoNot()
	{
		PlayLevel(() => {
			Layouts.Block("Decor", new Rect(3f, -1.8f, 5f, 12f)).gameObject.layer = Layers.WORLD_DECOR_INT;
			SplittableMesh wall = Layouts.Block("Bounds", new Rect(10f, -1.8f, 10f, 12f));
			wall.gameObject.layer = Layers.CAMERA_BOUNDS_INT;
			wall.gameObject.AddComponent<CameraBounds>();
			var query = Layouts.Make<ColliderQuerySystem>("BoundsQuery");
			query.gameObject.layer = Layers.UNSPLIT_CAMERA_BOUNDS_INT;
			query.queryLayerMask.value = 1 << Layers.UNSPLIT_CAMERA_BOUNDS_INT;
			query.colliderLayerMask.value = 1 << Layers.CAMERA_BOUNDS_INT;
			query.splitManager = GameController.instance.splitManager;
			GameController.instance.boundsQuerySystem = query;
			GameController.instance.cameraController.queryBoundsSystem = true;
		});
		TwoFingers(new Vector2(800f, 540f), new Vector2(1120f, 540f), new Vector2(400f, 0f), 0f, 1f);
		EngineHost.Run(2f);
		Assert.InRange(Cam.xform.position.x, 8f, 10f);
		Assert.Empty(EngineHost.Errors);
	}

	// Under the single-finger scheme Globals offers, a held finger pans only after the hold delay (a still one
	// makes no cut), zooming the view to zoomFoV while it pans and back out to minFoV when it lifts.
	[Fact]
	public void SingleFingerPansAfterTheHoldDelay()
	{
		PlayLevel();
		Globals.instance.controlType = InputSystem.ControlType.SingleTouchPanDelayed;
		try {
			float x = Cam.xform.position.x;
			Input.SetMousePosition(new Vector2(300f, 600f));
			Input.SetMouseButton(0, true);
			EngineHost.Run(0.4f);
			Assert.IsType<PanAltInputState>(GameController.instance.inputSystem.CurrentState);
			Assert.Equal(x, Cam.xform.position.x);
			Assert.Equal(Cam.zoomFoV, Cam.cam.fieldOfView);
			EngineHost.Run(0.2f);
			Input.SetMousePosition(new Vector2(500f, 600f));
			EngineHost.Frame();
			EngineHost.Frame();
			Assert.InRange(Cam.xform.position.x, x + 8f, x + 12f);
			Input.SetMouseButton(0, false);
			EngineHost.Run(0.1f);
			Assert.Equal(Cam.minFoV, Cam.cam.fieldOfView);
		}
		finally { Globals.instance.controlType = InputSystem.ControlType.DoubleTouchPan; }
		Assert.Empty(EngineHost.Errors);
	}
}
