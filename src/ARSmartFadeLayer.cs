/*
 * Fades a SplittableMesh and its split children as the camera passes this layer inside the portal
 * box. It swaps in a transparent material copy when alpha drops below 1 and restores the original
 * shared material at 1.
 */
using UnityEngine;


public class ARSmartFadeLayer : MonoBehaviour {
	SplittableMesh smesh;
	Transform worldCam;
	PortalManager portal;

	float z;
	
	Vector3 forward;

	public Material transparentMaterial;
	Material transparentMaterialInstance;

	Material solidMaterial;

	public float alphaRange = 1;
	public float minAlpha = 0.2f;
	private bool isSolid = true;
	float _alpha = 1;


	public float testalpha = 1;

	void Start() {
		smesh = GetComponent<SplittableMesh>();
		portal = GameController.instance.arController.portalManager;
		worldCam = GameController.instance.arController.scaleLink.worldCamera.transform;
		// Depth and facing are captured once at Start, so later moves of the layer are not
		// tracked.
		z = transform.position.z;
		forward = transform.forward;
		solidMaterial = smesh.meshRenderer.sharedMaterial;

		// fade graphics
		Alpha = 1;
	}

	/// <summary>
	/// Applies the material to the mesh and then recurses into each child's splittable mesh.
	/// </summary>
	public void SwitchMaterial (Material mat, SplittableMesh mesh) {
		mesh.meshRenderer.sharedMaterial = mat;
		if (mesh.children.Count > 0) {
			foreach (var m in mesh.children) {
				SwitchMaterial(mat, m.splittableMesh);
			}
		}
	}

	public float Alpha {
		get { return _alpha; }
		set {
			if (_alpha != value) {
				_alpha = value;

				if (value < 1 && isSolid) {
					// convert to transparent material
					if (transparentMaterialInstance == null) {
						// A per-object copy is created once, so changing its color leaves the
						// shared asset untouched.
						transparentMaterialInstance = new Material(transparentMaterial);
					}

					SwitchMaterial(transparentMaterialInstance, smesh);
					isSolid = false;
				} else if (value >= 1 && !isSolid) {
					SwitchMaterial(solidMaterial, smesh);
					isSolid = true;
				}

				transparentMaterialInstance.color = new Color(1, 1, 1, _alpha);
			}
		}
	}


	void LateUpdate() {
		if (portal.portalState != PortalManager.PortalState.InsideBox) {
			Alpha = 1;
			return;
		}

		// With alphaRange 1, a camera 0.4 past the layer gives f = -0.4 and ff = 1 - 0.6 = 0.4. It
		// is most transparent just past the layer, and opaque again at a full alphaRange past it
		// or anywhere in front.
		float f = z - worldCam.position.z;

		float ff = 1;

		if (f < 0) {
			ff = 1-(Mathf.Max (0, f+alphaRange) / alphaRange);
		}
		// The result never drops below minAlpha.
		Alpha = Mathf.Clamp (ff, minAlpha, 1);

		// compare degree of camera angles
		float dot = Vector3.Dot (forward, worldCam.forward);

	}

}
