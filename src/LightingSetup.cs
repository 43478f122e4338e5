/*
 * Applies flat ambient light, the main camera's background color and one Light's settings from
 * inspector values, and also runs in edit mode. Start applies them when applySettingsAutomatically
 * is set and registers this object with GameController when one exists. The Force Update context
 * menu applies them by hand.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Rendering;

[ExecuteInEditMode]
public class LightingSetup : MonoBehaviour {

	public bool applySettingsAutomatically = false;
	public Color backgroundColor = Color.white;

	public Color ambientColor = Color.white;
	public float ambientIntensity = 1f;

	public LightType lightType = LightType.Directional;
	public Color lightColor = Color.white;
	public float lightIntensity = 1f;
	public float lightRange = 1f;


	// Use this for initialization
	void Start ()
	{
		if (applySettingsAutomatically)
		{
			UpdateSettings();
		}

		if (GameController.instance != null)
		{
			GameController.instance.lightSettings = this;
		}
	}

	/// <summary>
	/// Searches the scene on each access and returns whichever Light FindObjectOfType finds first.
	/// </summary>
	public Light MainLight
	{
		get
		{
			return FindObjectOfType<Light>();
		}
	}

	[ContextMenu("Force Update")]
	void UpdateSettings ()
	{
		// Flat mode makes the single ambientLight color apply everywhere.
		RenderSettings.ambientMode = AmbientMode.Flat;
		RenderSettings.ambientLight = ambientColor;
		RenderSettings.ambientIntensity = ambientIntensity;

		if (Camera.main != null)
		{
			Camera.main.backgroundColor = backgroundColor;
		}

		var light = MainLight;
		if (light != null)
		{
			light.color = lightColor;
			light.intensity = lightIntensity;
			light.range = lightRange;
			light.type = lightType;
		}
	}
}
