/*
 * Gives the MeshRenderer its own copy of the shared material on Awake.
 */
using UnityEngine;

public class MaterialDuplicator : MonoBehaviour
{
	void Awake ()
	{
		var renderer = GetComponent<MeshRenderer>();
		if (renderer != null)
		{
			renderer.material = new Material(renderer.sharedMaterial);
		}
	}
}
