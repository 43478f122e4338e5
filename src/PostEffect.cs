using UnityEngine;

/// <summary>
/// A full-screen effect: draws mesh with material over the screen, reading the screen texture.
/// </summary>
public class PostEffect : MonoBehaviour {
	public Mesh mesh;
	public Material material;

	public virtual void Render (RenderTexture screenTexture) {
		if (mesh == null || material == null) {
			return;
		}
		material.mainTexture = screenTexture;
	}
}
