/// <summary>
/// Holds the project's layer names as strings and their layer indices as ints, so code can refer to
/// a layer without raw text or numbers; each _INT constant pairs with the string of the same base
/// name.
/// </summary>
public class Layers
{
    /// <summary>
    /// Each string must equal the layer name set in the project exactly, spaces and case included,
    /// because lookups such as LayerMask.NameToLayer match the text; nothing here checks that a
    /// string and its int agree.
    /// </summary>
    public const string DEFAULT = "Default";
    public const string TRANSPARENT_FX = "TransparentFX";
    public const string IGNORE_RAYCAST = "Ignore Raycast";
    public const string WATER = "Water";
    public const string UI = "UI";
    public const string INVISIBLE = "INVISIBLE";
    public const string WORLD = "World";
    public const string CRITTER = "Critter";
    public const string WORLD_DECOR = "WorldDecor";
    public const string BACKGROUND_DECOR = "BackgroundDecor";
    public const string TERRAIN_DECOR = "TerrainDecor";
    public const string CAMERA_BOUNDS = "CameraBounds";
    public const string WORLD_UI = "WorldUI";
    public const string UNSPLIT_WORLD = "UnsplitWorld";
    public const string UNSPLIT_CAMERA_BOUNDS = "UnsplitCameraBounds";
    public const string TRANSITION_CAMERA = "TransitionCamera";
    public const string SHIP_BRIDGESCREEN = "ShipBridge_Screen";
    public const string POST_EFFECT = "PostEffect";
    public const string CRITTER_FOREGROUND = "CritterForeground";
    public const string LASER_TARGET = "LaserTarget";
    public const string DYNAMIC_WATER = "DynamicWater";

    /// <summary>
    /// The AR layers fill the top of the index range, 24 to 31, as the int constants below show.
    /// </summary>
    public const string ARUNSPLIT_TWO = "AR_UnsplitTwo";
    public const string ARCRITTERTWO = "AR_Critter_Two";
    public const string ARBACKGROUNDTWO = "AR_Background_Two";
    public const string ARUNSPLIT_ONE = "AR_UnsplitOne";
    public const string ARCRITTERONE = "AR_Critter_One";
    public const string ARBACKGROUNDONE = "AR_Background_One";

    public const string ARPORTALOUTSIDE = "AR_Portal_Outside";
    public const string ARPORTALINSIDE = "AR_Portal_Inside";

    /// <summary>
    /// These are indices, not masks: shift one bit to build a mask, e.g. 1 &lt;&lt; WORLD_INT is
    /// 512, 1 &lt;&lt; CRITTER_INT is 1024, and a mask for both is 1536.
    /// </summary>
    public const int DEFAULT_INT = 0;
    public const int TRANSPARENT_FX_INT = 1;
    public const int IGNORE_RAYCAST_INT = 2;
    /// <summary>
    /// No constant has index 3, 6 or 7, so the values jump from 2 to 4 and from 5 to 8.
    /// </summary>
    public const int WATER_INT = 4;
    public const int UI_INT = 5;
    public const int INVISIBLE_INT = 8;
    public const int WORLD_INT = 9;
    public const int CRITTER_INT = 10;
    public const int WORLD_DECOR_INT = 11;
    public const int BACKGROUND_DECOR_INT = 12;
    public const int TERRAIN_DECOR_INT = 13;
    public const int CAMERA_BOUNDS_INT = 14;
    public const int WORLD_UI_INT = 15;
    public const int UNSPLIT_WORLD_INT = 16;
    public const int UNSPLIT_CAMERA_BOUNDS_INT = 17;
    public const int TRANSITION_CAMERA_INT = 18;
    public const int SHIP_BRIDGESCREEN_INT = 19;
    public const int POST_EFFECT_INT = 20;
    public const int CRITTER_FOREGROUND_INT = 21;
    public const int LASER_TARGET_INT = 22;
    public const int DYNAMIC_WATER_INT = 23;

    public const int ARUNSPLIT_TWO_INT = 24;
    public const int ARCRITTERTWO_INT = 25;
    public const int ARBACKGROUNDTWO_INT = 26;
    public const int ARUNSPLIT_ONE_INT = 27;
    public const int ARCRITTERONE_INT = 28;
    public const int ARBACKGROUNDONE_INT = 29;

    public const int ARPORTALOUTSIDE_INT = 30;
    /// <summary>
    /// 31 is the highest layer index Unity allows, so 1 &lt;&lt; ARPORTALINSIDE_INT sets the sign
    /// bit of an int mask and comes out negative.
    /// </summary>
    public const int ARPORTALINSIDE_INT = 31;
}
