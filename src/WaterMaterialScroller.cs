/*
 * Scrolls the water edge and fill textures over time and pulses the fill scale with sine waves.
 * The first instance to start drives both materials, and later instances disable themselves.
 * OnDestroy resets both materials to the default offset and scale.
 */
using UnityEngine;

public class WaterMaterialScroller : MonoBehaviour {

    static WaterMaterialScroller instance;
    public Material edgeMaterial;
    public Material fillMaterial;
    public bool reverseFlowDirection;

    public Vector2 edgeOffsetScaler;
    public Vector2 fillOffsetScaler;
    public SineWaveSettings fillScaleSineWaveX;
    public SineWaveSettings fillScaleSineWaveY;

	// Use this for initialization
	void Start () {
        if (instance != null) {
            enabled = false;
            return;
        }
        instance = this;
        if (reverseFlowDirection) {
            edgeOffsetScaler.x *= -1;
            fillOffsetScaler.x *= -1;
        }
	}

	Vector2 ClampV2(Vector2 vec) {
		// The remainder keeps the offset small as time grows while keeping its sign: 3.25 becomes
		// 0.25 and -1.5 becomes -0.5.
		vec.x %= 1f;
		vec.y %= 1f;
		return vec;
	}
	
	// Update is called once per frame
	void Update () {
        fillMaterial.mainTextureOffset = ClampV2(Time.time * fillOffsetScaler);
        fillMaterial.mainTextureScale = new Vector2(fillScaleSineWaveX.GetValue(), fillScaleSineWaveY.GetValue());
        edgeMaterial.mainTextureOffset = ClampV2(Time.time * edgeOffsetScaler);
	}

    void OnDestroy() {
        if (instance != this)
            return;
        edgeMaterial.mainTextureOffset = Vector2.zero;
        edgeMaterial.mainTextureScale = Vector2.one;
        fillMaterial.mainTextureOffset = Vector2.zero;
        fillMaterial.mainTextureScale = Vector2.one;
        instance = null;
    }
}
