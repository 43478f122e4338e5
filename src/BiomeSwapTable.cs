/*
 * Editor-creatable asset type; ASSET_LOCATION gives its project path.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "BiomeSwapTable", menuName = "SplitterCritters/BiomeSwapTable", order = 1)]
public class BiomeSwapTable : ScriptableObject {
    public static string ASSET_LOCATION = "Assets/Prefabs/Biome Swap Table.asset";
}
