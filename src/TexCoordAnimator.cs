/*
 * Scrolls a texture by writing scale (1,1) and a time-based offset into the texture's _ST property
 * on the renderer's shared material, so every object using that material scrolls together.
 * OnDestroy resets the offset to zero.
 */
using UnityEngine;

public class TexCoordAnimator : MonoBehaviour {
	
	Material material;
	public Vector2 animSpeed;
	
	public string texName = "_MainTex";
	int texPropID;
	public bool modulo = true;
	
	void Awake() {
		MeshRenderer rend = GetComponent<MeshRenderer>();
		// Without a renderer or material the component disables itself, so Update never runs on a
		// null material.
		if (rend == null) {
			enabled = false;
			return;
		}
		material = rend.sharedMaterial;
		if (material == null) {
			enabled = false;
		}
		
		texPropID = Shader.PropertyToID(texName+"_ST");
	}

	void Update() {
		float time = Time.time;
		Vector2 offset = animSpeed*time;
		if (modulo) {
			// Wrapping keeps the offset below 1 in magnitude: a speed of 0.3 at time 5 gives 1.5,
			// stored as 0.5.
			offset.x %= 1;
			offset.y %= 1;
		}
		material.SetVector(texPropID, new Vector4(1, 1, offset.x, offset.y));
	}
	
	void OnDestroy() {
		if (material != null) {
			material.SetVector(texPropID, new Vector4(1, 1, 0, 0));
		}
	}

}
