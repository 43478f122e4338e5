/*
 * Sets the enabled flag off or on for each mesh in a list, so split-away meshes can be hidden and
 * shown again.
 */
using UnityEngine;

public class MeshDeactivationManager : MonoBehaviour
{
	public static void ReactivateList(FastList<SplittableMesh> meshes)
	{
		for(int i = 0; i < meshes.Count; i++)
			meshes[i].enabled = true;
	}
	
	public static void DeactivateList(FastList<SplittableMesh> meshes)
	{
		for(int i = 0; i < meshes.Count; i++)
			meshes[i].enabled = false;
	}
}
