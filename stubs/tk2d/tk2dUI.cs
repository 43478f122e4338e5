// Stand-in for 2D Toolkit UI: UI cameras and UI items raising press/release/click/hover events and messages from mouse or touch input.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A hidden driver, created when an item is enabled, polls the first touch or the left mouse button
/// each frame, picks the nearest enabled item under the pointer through the highest-depth UI
/// camera, and raises hover, down, up and click, with click only when release happens over the
/// pressed item.
/// </summary>
public class tk2dUICamera : MonoBehaviour { }

public class tk2dUIItem : MonoBehaviour
{
	public GameObject sendMessageTarget;
	public string SendMessageOnDownMethodName = "";
	public string SendMessageOnUpMethodName = "";
	public string SendMessageOnClickMethodName = "";
	public bool isHoverEnabled;

	public event Action OnDown, OnUp, OnClick, OnHoverOver, OnHoverOut;

	void OnEnable() { tk2dUIInputDriver.Ensure(); }

	internal void Raise(int kind)
	{
		Action a = kind == 0 ? OnDown : kind == 1 ? OnUp : kind == 2 ? OnClick : kind == 3 ? OnHoverOver : OnHoverOut;
		a?.Invoke();
		string method = kind == 0 ? SendMessageOnDownMethodName : kind == 1 ? SendMessageOnUpMethodName : kind == 2 ? SendMessageOnClickMethodName : null;
		if (sendMessageTarget != null && !string.IsNullOrEmpty(method)) sendMessageTarget.SendMessage(method, SendMessageOptions.DontRequireReceiver);
	}
}

internal class tk2dUIInputDriver : MonoBehaviour
{
	static tk2dUIInputDriver instance;
	tk2dUIItem pressed, hovered;
	bool wasHeld;

	internal static void Ensure()
	{
		if (instance != null) return;
		var go = new GameObject("[tk2dUIInput]");
		instance = go.AddComponent<tk2dUIInputDriver>();
		DontDestroyOnLoad(go);
	}

	void Update()
	{
		Vector3 pos;
		bool held;
		if (Input.touchCount > 0) {
			var t = Input.GetTouch(0);
			pos = t.position;
			held = t.phase != TouchPhase.Ended && t.phase != TouchPhase.Canceled;
		} else {
			pos = Input.mousePosition;
			held = Input.GetMouseButton(0);
		}
		bool down = held && !wasHeld, up = !held && wasHeld;
		wasHeld = held;
		var over = HitTest(pos);
		if (over != hovered) {
			if (hovered != null && hovered.isHoverEnabled) hovered.Raise(4);
			if (over != null && over.isHoverEnabled) over.Raise(3);
			hovered = over;
		}
		if (down && over != null) {
			pressed = over;
			over.Raise(0);
		}
		if (up && pressed != null) {
			var p = pressed;
			pressed = null;
			p.Raise(1);
			if (p == over) p.Raise(2);
		}
	}

	static tk2dUIItem HitTest(Vector3 screenPos)
	{
		var cams = new List<Camera>();
		var uiCams = EngineHost.FindAll<tk2dUICamera>(false);
		foreach (var u in uiCams) {
			var c = u.GetComponent<Camera>();
			if (u.enabled && c != null && c.enabled) cams.Add(c);
		}
		if (uiCams.Count == 0 && Camera.main != null) cams.Add(Camera.main);
		cams.Sort((a, b) => b.depth.CompareTo(a.depth));
		var items = EngineHost.FindAll<tk2dUIItem>(false);
		foreach (var cam in cams) {
			Ray ray = cam.ScreenPointToRay(screenPos);
			tk2dUIItem best = null;
			float bestDist = float.MaxValue;
			foreach (var item in items) {
				if (!item.enabled || (cam.cullingMask & (1 << item.gameObject.layer)) == 0) continue;
				float d = Distance(item, ray);
				if (d < bestDist) { bestDist = d; best = item; }
			}
			if (best != null) return best;
		}
		return null;
	}

	static float Distance(tk2dUIItem item, Ray ray)
	{
		var c3 = item.GetComponent<Collider>();
		if (c3 != null && c3.enabled) return RayBox(ray, c3.bounds.min, c3.bounds.max);
		var c2 = item.GetComponent<Collider2D>();
		if (c2 == null || !c2.enabled || Mathf.Abs(ray.direction.z) < 1e-6f) return float.MaxValue;
		Bounds b = c2.bounds;
		float t = (c2.transform.position.z - ray.origin.z) / ray.direction.z;
		Vector3 p = ray.origin + ray.direction * t;
		return t >= 0f && p.x >= b.min.x && p.x <= b.max.x && p.y >= b.min.y && p.y <= b.max.y ? t : float.MaxValue;
	}

	static float RayBox(Ray ray, Vector3 min, Vector3 max)
	{
		float near = 0f, far = float.MaxValue;
		for (int i = 0; i < 3; i++) {
			float o = At(ray.origin, i), d = At(ray.direction, i), lo = At(min, i), hi = At(max, i);
			if (Mathf.Abs(d) < 1e-9f) {
				if (o < lo || o > hi) return float.MaxValue;
				continue;
			}
			float t1 = (lo - o) / d, t2 = (hi - o) / d;
			near = Mathf.Max(near, Mathf.Min(t1, t2));
			far = Mathf.Min(far, Mathf.Max(t1, t2));
		}
		return near <= far ? near : float.MaxValue;
	}

	static float At(Vector3 v, int i) { return i == 0 ? v.x : i == 1 ? v.y : v.z; }
}
