/*
 * Holds the component references of one split mesh piece and resets its SplittableMesh state.
 * PoolReset runs from Awake: it clears physics and children, re-enables the mesh and makes it
 * visible. DynamicReset clears only physics, children and ignoreVisuals. RecalculateBounds
 * refreshes render bounds unless visuals are ignored, and always rebuilds the bounding circle.
 */
using UnityEngine;

public class SplitMesh : MonoBehaviour 
{
    public MeshFilter meshFilter;
    public MeshRenderer meshRenderer;
    public SplittableMesh splittableMesh;
    public Transform xform;
    public EdgeCollider2D edgeCollider;

    public bool passedLeft;

    public SplittableMesh parentObject;

    public GameObject parent;
    public GameObject gameObject;

    public MeshBuilder meshBuilder;

    [System.NonSerialized]
    public bool _isFromPhysicsPool = false;

    void Awake()
    {
        PoolReset();
    }

	public void OnCreated () 
    {
	}

    public void RecalculateBounds()
    {
        if(!splittableMesh.ignoreVisuals)
        {
            meshBuilder.RecalculateBounds();
        }

        splittableMesh.GenerateBoundingCircle();
        // The hull is dropped so none from the previous geometry survives.
        splittableMesh.convexHull = null;
    }

    public void PoolReset()
    {
        // return physics to the prefab
        if(splittableMesh.hasPhysics)
        {
            splittableMesh.ClearPhysics();
        }

        splittableMesh.children.Clear();

        splittableMesh.enabled = true;

        splittableMesh.ignoreVisuals = false;
        splittableMesh.IsVisible = true;
    }

    // used when un-splitting so we don't touch the parent's physics
    public void DynamicReset()
    {
        // return physics to the prefab
        if(splittableMesh.hasPhysics)
        {
            splittableMesh.ClearPhysics();
        }

        splittableMesh.ignoreVisuals = false;

        splittableMesh.children.Clear();
    }
}
