using UnityEngine;

/// <summary>
/// Shows the mouse cursor while the mouse is in use and hides it after a while idle or once touches
/// come in. One instance lives across scenes.
/// </summary>
public class MouseCursorUtil : MonoBehaviour {
	public float hideAfterIdle = 3f;

	static MouseCursorUtil instance;

	Vector3 lastMousePosition;
	float lastMoveTime;

	public static void EnsureInstance () {
		if (instance != null) {
			return;
		}
		GameObject go = new GameObject("MouseCursorUtil");
		DontDestroyOnLoad(go);
		instance = go.AddComponent<MouseCursorUtil>();
	}

	void Start () {
		lastMousePosition = Input.mousePosition;
		lastMoveTime = Time.unscaledTime;
	}

	void Update () {
		if (Input.touchCount > 0) {
			lastMoveTime = -hideAfterIdle;
		} else if (Input.mousePosition != lastMousePosition || Input.GetMouseButton(0)) {
			lastMoveTime = Time.unscaledTime;
		}
		lastMousePosition = Input.mousePosition;

		NativeServices.cursorVisible = Time.unscaledTime - lastMoveTime < hideAfterIdle;
	}
}
