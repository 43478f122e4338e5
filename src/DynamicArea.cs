using UnityEngine;

// meant as an editor-only object to help refresh the position of an area in real-time.
public class DynamicArea : MonoBehaviour {
	public BaseArea area;

	void Start() {
		if( area == null ) {
			area = GetComponent<BaseArea>();
		}
	}

	/// <summary>
	/// Replays all cuts every frame, so it is only suited to editing.
	/// </summary>
	void Update() {
		if( area != null ) {
			area.DynamicResplit();
		}
	}
}
