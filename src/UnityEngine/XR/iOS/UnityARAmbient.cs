/*
 * While enabled, sets the scene's ambient light from AR light estimation on every AR frame update.
 * The colour is a blend from unlitColor to litColor by the square root of intensity ÷ 1000,
 * clamped to 0–1, so an intensity of 250 gives a blend of 0.5.
 */
using UnityEngine;

namespace UnityEngine.XR.iOS
{
	public class UnityARAmbient : MonoBehaviour
	{
		private Light l;
		public float maxIntensity = 1.0f;
		public Color unlitColor = Color.black;
		public Color litColor = Color.white;
		
		public void Start () {
			l = GetComponent<Light>();
		}
		
		void OnEnable() {
			UnityARSessionNativeInterface.ARFrameUpdatedEvent += UpdateAmbientIntensity;
		}
		
		void OnDisable() {
			UnityARSessionNativeInterface.ARFrameUpdatedEvent -= UpdateAmbientIntensity;
		}

		void UpdateAmbientIntensity(UnityARCamera camera) {
			float ambientIntensity = camera.lightEstimation.ambientIntensity;

			RenderSettings.ambientLight = Color.Lerp( unlitColor, litColor, Mathf.Pow(Mathf.Clamp01( (ambientIntensity) / 1000 ), 0.5f) );
		}
	}
}
