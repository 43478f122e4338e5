/*
 * Hides a marker mesh at Start, which also runs in the editor. When forceZ is set, the local Z is
 * pinned to forceZvalue. The renderer is then disabled and its shared material and mesh references
 * are cleared, which removes the references rather than only hiding them.
 */
using UnityEngine;

[ExecuteInEditMode]
public class CameraBounds : MonoBehaviour {

    MeshRenderer meshRenderer;
    MeshFilter meshFilter;

    public bool forceZ = true;
    public float forceZvalue = -0.05f;

    void Start() {
        ForceZ();
        DisableMeshRenderer();
    }

    void ForceZ() {
        if (forceZ) {
            Vector3 tmp = transform.localPosition;
            tmp.z = forceZvalue;
            transform.localPosition = tmp;
        }
    }

    void DisableMeshRenderer() {
        if (meshRenderer == null) {
            meshRenderer = GetComponent<MeshRenderer>();
        }
        if (meshRenderer != null) {
            meshRenderer.enabled = false;
            meshRenderer.sharedMaterial = null;
        }
        if (meshFilter == null) {
            meshFilter = GetComponent<MeshFilter>();
        }
        if (meshFilter != null) {
            meshFilter.sharedMesh = null;
        }
    }
}
