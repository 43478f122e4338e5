// Stand-in for the Unity engine: LayerMask (32-layer bit mask; the project's layer table).
namespace UnityEngine
{
    public struct LayerMask
    {
        public int value;

        /// <summary>
        /// Layer names are fixed in this array, unlike Unity, which reads them from the project's
        /// layer settings.
        /// </summary>
        static readonly string[] names = {
            "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null,
            "INVISIBLE", "World", "Critter", "WorldDecor", "BackgroundDecor", "TerrainDecor", "CameraBounds", "WorldUI",
            "UnsplitWorld", "UnsplitCameraBounds", "TransitionCamera", "ShipBridge_Screen", "PostEffect", "CritterForeground", "LaserTarget", "DynamicWater",
            "AR_UnsplitTwo", "AR_Critter_Two", "AR_Background_Two", "AR_UnsplitOne", "AR_Critter_One", "AR_Background_One", "AR_Portal_Outside", "AR_Portal_Inside" };

        public static int NameToLayer(string layerName) => layerName == null ? -1 : System.Array.IndexOf(names, layerName);
        public static implicit operator int(LayerMask mask) => mask.value;
    }
}
