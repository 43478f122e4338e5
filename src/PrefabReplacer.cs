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
        // The copy goes under the same parent at this placeholder's world pose, so it appears where
        // the placeholder sat.
        Instantiate(prefab, xform.position, xform.rotation, xform.parent);
    }
}
