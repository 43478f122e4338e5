using UnityEngine;

/// <summary>
/// Reads the first two touches (the mouse stands in for the first when nothing touches the screen)
/// into touchOne/touchTwo each frame, starts a gesture through DetectState when no input state is
/// active, and runs the active state.
/// </summary>
public abstract class BaseInputSystem : MonoBehaviour {
	public Camera worldCamera;
	public TouchVisuals touchVisualsPrefab;
	public bool inputEnabled = true;
	public bool preventClick;

	public TouchData touchOne;
	public TouchData touchTwo;
	protected InputState currentState;

	public InputState CurrentState {
		get { return currentState; }
	}

	public bool InputEnabled {
		get { return inputEnabled; }
		set {
			inputEnabled = value;
			if(!value) AbortState();
		}
	}

	public virtual void Start () {
		if(worldCamera == null) worldCamera = Camera.main;
		touchOne = new TouchData(this, 0);
		touchTwo = new TouchData(this, 1);
		touchOne.otherTouch = touchTwo;
		touchTwo.otherTouch = touchOne;
	}

	protected virtual void Update () {
		touchOne.Read();
		touchTwo.Read();
		if(!inputEnabled) return;

		// A press that went to a UI button is swallowed until every finger is up.
		if(preventClick) {
			AbortState();
			if(!touchOne.IsTouching && !touchTwo.IsTouching) preventClick = false;
			return;
		}

		if(currentState == null) DetectState();
		if(currentState != null) currentState.Update();
	}

	public virtual void LateUpdate () {
		touchOne.EndFrame();
		touchTwo.EndFrame();
	}

	protected abstract void DetectState ();

	public void SetState (InputState state) {
		currentState = state;
	}

	void AbortState () {
		if(currentState == null) return;
		InputState state = currentState;
		currentState = null;
		state.Abort();
		touchOne.Deactivate();
		touchTwo.Deactivate();
	}

	// Screen position to the world point on the z = 0 plane.
	public Vector3 GetWorldPoint (Vector3 screenPos) {
		screenPos.z = -worldCamera.transform.position.z;
		return worldCamera.ScreenToWorldPoint(screenPos);
	}

	public class InputState {
		public BaseInputSystem system;

		public InputState (BaseInputSystem system) {
			this.system = system;
		}

		protected TouchData touchOne {
			get { return system.touchOne; }
		}

		protected TouchData touchTwo {
			get { return system.touchTwo; }
		}

		public virtual void Activate () {
		}

		public virtual void Abort () {
		}

		public virtual void Update () {
		}

		public virtual void LateUpdate () {
		}
	}

	public class TouchData {
		public int index;
		public TouchData otherTouch;
		public TouchVisuals visuals;

		public Vector2 currentPosition;
		public Vector2 downPosition;
		public Vector3 currentWorldPosition;
		public Vector3 downWorldPosition;
		public float downTime;

		private BaseInputSystem system;
		private bool isDown;
		private bool wasDown;
		private bool anchored;

		public TouchData (BaseInputSystem system, int index) {
			this.system = system;
			this.index = index;
			visuals = system.touchVisualsPrefab != null ? UnityEngine.Object.Instantiate(system.touchVisualsPrefab) : new GameObject("Touch" + index).AddComponent<TouchVisuals>();
			visuals.Deactivate();
		}

		public bool Pressed {
			get { return isDown && !wasDown; }
		}

		public bool Released {
			get { return !isDown && wasDown; }
		}

		public bool IsTouching {
			get { return isDown; }
		}

		public Vector3 ScreenPosition {
			get { return currentPosition; }
		}

		public Vector3 WorldPosition {
			get { return currentWorldPosition; }
		}

		// The press's screen point is mapped through the camera as it is now, so a zoom or pan
		// since the press moves no still finger.
		public float DistanceFromWorldPress {
			get { return Vector2.Distance(currentWorldPosition, system.GetWorldPoint(downPosition)); }
		}

		public void Read () {
			if(Input.touchCount > index) {
				Touch touch = Input.GetTouch(index);
				isDown = touch.phase != TouchPhase.Ended && touch.phase != TouchPhase.Canceled;
				currentPosition = touch.position;
			}
			else if(index == 0 && Input.touchCount == 0) {
				isDown = Input.GetMouseButton(0);
				if(isDown || wasDown) currentPosition = Input.mousePosition;
			}
			else {
				isDown = false;
			}
			if(isDown || wasDown) currentWorldPosition = system.GetWorldPoint(currentPosition);
			if(Pressed) {
				downTime = Time.time;
				downPosition = currentPosition;
				downWorldPosition = currentWorldPosition;
			}
		}

		public void EndFrame () {
			wasDown = isDown;
		}

		public void Activate () {
			Activate(currentWorldPosition, false);
		}

		// An anchored marker stays where it was put instead of following the finger.
		public void Activate (Vector3 worldPos, bool anchored) {
			this.anchored = anchored;
			visuals.gameObject.SetActive(true);
			visuals.Scale = visuals.originalScale.x;
			visuals.UpdatePosition(worldPos);
		}

		public void Deactivate () {
			visuals.Deactivate();
		}

		public void UpdateVisuals () {
			if(!anchored && visuals.gameObject.activeSelf) visuals.UpdatePosition(currentWorldPosition);
		}
	}
}
