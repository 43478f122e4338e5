using UnityEngine;

/// <summary>
/// The drag handle of a split line; it stays on the line's centre as moved by the right side.
/// </summary>
public class SplitLineHandle : MonoBehaviour {
	[System.NonSerialized] public SplitData data;

	public void UpdateHandlePosition () {
		transform.position = data.lineVisualsCenter + (Vector3)data.rightOffset;
	}
}
