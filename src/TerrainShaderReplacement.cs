using UnityEngine;
using System.Collections;
using System.Collections.Generic;
#if UNITY_EDITOR
using UnityEditor;
#endif

[ExecuteInEditMode]
public class TerrainShaderReplacement : MonoBehaviour {
    public TerrainShaderOverlay overlay;
    public TerrainShader terrainShader;
    public Texture2D texture;
    public Vector4 shadingArea;
    public List<GameObject> customObjectList;

    private Dictionary<Material, Material> _materialReplacementCache = new Dictionary<Material, Material>();

    public static TerrainShaderReplacement instance;

    void Awake() {
        CalculateShadingArea();
    }

    void OnEnable() {
        instance = this;
    }

    void OnDisable() {
        instance = null;
    }

    // Use this for initialization
    IEnumerator Start () {
        if (!Application.isPlaying) {
            yield break;
        }
        _materialReplacementCache.Clear();
        yield return null;
        CalculateShadingArea();
        if (customObjectList.Count > 0) {
            foreach (GameObject obj in customObjectList) {
                SetupObject(obj);
            }
        }
        else {
            foreach (GameObject obj in GameObject.FindGameObjectsWithTag(Tags.SHADED_TERRAIN)) {
                SetupObject(obj);
            }

            foreach (GameObject obj in GameObject.FindGameObjectsWithTag(Tags.SHADED_TERRAIN_DECAL)) {
                SetupObject(obj);
            }
        }

        overlay.meshRenderer.enabled = false;
        overlay.GetComponent<SplittableMesh>().enabled = false;
    }

    static bool changedMaterial = false;

    public void SetupObject(GameObject obj)
    {
        SplittableMesh splittableMesh = obj.GetComponent<SplittableMesh>();
        if (splittableMesh == null) {
            return;
        }

        changedMaterial = false;

        Material[] array = splittableMesh.sharedMaterials;
        if (array == null)
        {
            Material mat = CheckMaterial(splittableMesh.meshRenderer.sharedMaterial);
            splittableMesh.meshRenderer.sharedMaterial = mat;
        }
        else {
            for (int i = 0; i < array.Length; i++)
            {
                Material mat = array[i];
                array[i] = CheckMaterial(mat);
            }
            splittableMesh.meshRenderer.sharedMaterials = array;
        }

        if (changedMaterial)
        {
            FastValueList<Vector2> uvs = GenerateShadingUVs(splittableMesh);
            splittableMesh.SetUV2(uvs);
        }
    }
    static List<Vector2> uvCacheList = new List<Vector2>(1024);

    FastValueList<Vector2> GenerateShadingUVs(SplittableMesh smesh) {
        FastValueList<Vector3> filledPoints = smesh.GetCachedVertices();
        Vector3[] items = filledPoints.array;
        Transform xform = smesh.transform;
        uvCacheList = new List<Vector2>(filledPoints.length);
        for (int i = 0; i < filledPoints.length; i++) {
            Vector3 pos = xform.TransformPoint(items[i]);
            uvCacheList.Add(new Vector2(
                (pos.x - shadingArea.x) / shadingArea.z,
                (pos.y - shadingArea.y) / shadingArea.w
            ));
        }
        for (int i = filledPoints.length; i < items.Length; i++) {
            uvCacheList.Add(Vector2.zero);
        }
        return new FastValueList<Vector2>(uvCacheList);
    }

    Material CheckMaterial(Material mat) {
        if (mat == null) {
            return mat;
        }
        
        if (_materialReplacementCache.ContainsKey(mat)) {
            changedMaterial = true;
            return _materialReplacementCache[mat];
        }
        if (mat.HasProperty("_ShadingTex") && texture != null) {
            Material matOrig = mat;
            mat = Instantiate(mat);
            mat.SetTexture("_ShadingTex", texture);
            _materialReplacementCache[matOrig] = mat;
            changedMaterial = true;
        }
        return mat;
    }

    public void QuickSetupMaterial(Material mat, SplittableMesh smesh) {
        if (mat.HasProperty("_ShadingTex") && texture != null) {
            mat.SetTexture("_ShadingTex", texture);
            FastValueList<Vector2> uvs = GenerateShadingUVs(smesh);
            smesh.SetUV2(uvs);
        }
    }

    [ContextMenu("Calculate Shading Area")]
    public void CalculateShadingArea() {
        Transform xform = terrainShader.transform;
        shadingArea = new Vector4(
            xform.TransformPoint(new Vector3(-terrainShader.width, 0, 0)).x,
            xform.TransformPoint(new Vector3(0, -terrainShader.height, 0)).y,
            terrainShader.width * 2,
            terrainShader.height * 2
        );
    }
}
