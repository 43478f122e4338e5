/*
 * Settings for a moving platform that also run in edit mode: hidden lists of platforms, dynamic
 * areas and objects, flags for running in FixedUpdate and/or Update, whether position and rotation
 * are applied, and its audio library.
 */
using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]
public class MovingPlatformConfig : MonoBehaviour {

	[HideInInspector]
	public List<MovingPlatform> movingPlatforms = new List<MovingPlatform>();

	[HideInInspector]
	public List<DynamicArea> dynamicAreas = new List<DynamicArea>();

	[HideInInspector]
	public List<DynamicWorldObject> dynamicObjects = new List<DynamicWorldObject>();

	[Tooltip("Make the platform run in FixedUpdate - good for physics things")]
	public bool runInFixedUpdate = true;

	[Tooltip("Make the platform run in Update - good for visual things if you need 100% accuracy")]
	public bool runInUpdate;

	public bool applyPosition = true;
	public bool applyRotation;

	public MovingPlatformAudioLibrary audioConfig;
}
