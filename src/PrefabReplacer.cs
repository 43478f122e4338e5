using UnityEngine;

public class PrefabReplacer : MonoBehaviour
{
    public GameObject prefab;
    public bool forceZeroPosition = true;

    void Awake()
    {
        Transform xform = transform;
        if (forceZeroPosition) {
            xform.position = Vector3.zero;
        }
        // The local transform is used for the copy under the same parent, so it appears where this
        // placeholder sat.
        Instantiate(prefab, xform.localPosition, xform.localRotation, xform.parent);
    }
}
