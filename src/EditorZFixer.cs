/*
 * At Start, in edit mode too, sets local Z to forceZ and keeps X and Y.
 */
using UnityEngine;

[ExecuteInEditMode]
public class EditorZFixer : MonoBehaviour {
	public float forceZ = -0.025f;

	// Use this for initialization
	void Start () {
		transform.localPosition = transform.localPosition.SetZ(forceZ);
	}
}
