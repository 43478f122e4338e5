/// <summary>
/// Names the project's object tags as string constants for tag checks such as CompareTag; the first
/// seven are Unity's built-in tags, the rest are project-defined, and each must match the tag
/// exactly.
/// </summary>
public class Tags
{
    public const string UNTAGGED = "Untagged";
    public const string RESPAWN = "Respawn";
    public const string FINISH = "Finish";
    public const string EDITOR_ONLY = "EditorOnly";
    public const string MAIN_CAMERA = "MainCamera";
    public const string PLAYER = "Player";
    public const string GAME_CONTROLLER = "GameController";
    public const string SHADED_TERRAIN = "ShadedTerrain";
    public const string PAN_START = "PanStart";
    public const string SHADED_TERRAIN_DECAL = "ShadedTerrainDecal";
    public const string AR_FLOOR_PLANE = "ARFloorPlane";
}
