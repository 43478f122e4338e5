/*
 * One fragment of a SecretObject whose colour pulses by its HintValue. Start gives the piece its
 * own copy of the material, Update blends from BASE_COLOR toward HIGHLIGHT_COLOR by the hint times
 * the sine wave value, and OnDestroy frees the copy. While IS_CREATING_PIECES is set, Awake and
 * Start skip their setup.
 */
using UnityEngine;

public class SecretObjectPiece : MonoBehaviour
{

	public static Color BASE_COLOR = new Color(0, 0, 0, 0);
	public static Color HIGHLIGHT_COLOR = new Color(.7f, .7f, .7f, 0);
	public static bool IS_CREATING_PIECES = false;

	float hintValue;

	Material mat;
	public SineWaveSettings sineWave = new SineWaveSettings(10, 0, .3f, .7f, false);
	public SplittableMesh smesh;

	public float HintValue
	{
		get { return hintValue; }
		set
		{
			if (hintValue != value)
			{
				hintValue = value;
			}
		}
	}
	
	void Awake()
	{
		if (IS_CREATING_PIECES)
			return;

		smesh = GetComponent<SplittableMesh>();
	}

	void Start()
	{
		if (IS_CREATING_PIECES)
			return;

		MeshRenderer rendr = GetComponent<MeshRenderer>();
		// The copy keeps this piece's colour changes from reaching other renderers that share the
		// original material.
		mat = new Material(rendr.sharedMaterial);
		TerrainShaderReplacement.instance.QuickSetupMaterial(mat, smesh);
		mat.name = "CLONED MATERIAL";
		rendr.sharedMaterial = mat;
	}

	void Update()
	{
		// Example: a hint of 0.5 with a sine value of 0.6 blends 30% of the way to
		// HIGHLIGHT_COLOR; a hint of 0 holds BASE_COLOR.
		mat.color = Color.Lerp(BASE_COLOR, HIGHLIGHT_COLOR, hintValue * sineWave.GetValue());
	}

	void OnDestroy()
	{
		if (mat != null)
			Destroy(mat);
	}
}
