/// <summary>
/// Names the project's scenes as string constants so code can load or compare scenes without typing
/// the text; each value must equal the scene's name exactly, case and underscores included.
/// </summary>
public class Scenes
{
    /// <summary>
    /// Being const, these can serve as case labels in a switch over a scene name, and each use
    /// compiles the literal text into the calling code.
    /// </summary>
    public const string TITLE = "Title";
    public const string LEVEL_SELECT = "LevelSelect";
    public const string SETTINGS = "Settings";
    public const string CREDITS = "Credits";
    /// <summary>
    /// Values use underscores and camel case that the constant names don't follow, so copy the
    /// string value, not the constant name, when matching by hand.
    /// </summary>
    public const string SHIPBRIDGE = "Ship_Bridge";
    /// <summary>
    /// Level scenes follow Level_, then a group, then a name, but splitting on underscores gives
    /// different counts, e.g. three parts here and five for Level_Laser_Reflector_Block_Intro.
    /// </summary>
    public const string LEVELSIMPLEINTRO = "Level_Simple_Intro";
    public const string LEVELSIMPLEDOWN = "Level_Simple_Down";
    public const string LEVELSIMPLEGET_OVER_LEDGE = "Level_Simple_GetOverLedge";
    public const string LEVELSIMPLEANGLE_GAP = "Level_Simple_AngleGap";
    public const string LEVELSIMPLEELEVATE = "Level_Simple_Elevate";
    public const string LEVELSIMPLEENEMY = "Level_Simple_Enemy";
    public const string LEVELSIMPLETRAP_ENEMY = "Level_Simple_TrapEnemy";
    public const string LEVELORANGEINTRO = "Level_Orange_Intro";
    public const string LEVELORANGELAVA_FALL = "Level_Orange_LavaFall";
    public const string LEVELORANGEGAP_HOP = "Level_Orange_GapHop";
    public const string LEVELREDINTRO = "Level_Red_Intro";
    public const string LEVELREDLIFT = "Level_Red_Lift";
    public const string LEVELREDDOUBLE_WALL = "Level_Red_DoubleWall";
    public const string LEVELORANGE_REDPASS_THROUGH_WALL = "Level_OrangeRed_PassThroughWall";
    public const string LEVELWATERINTRO = "Level_Water_Intro";
    public const string LEVELWATERTUNNEL = "Level_Water_Tunnel";
    public const string LEVELWATERELEVATOR = "Level_Water_Elevator";
    public const string LEVELWATERCLIMB = "Level_Water_Climb";
    public const string LEVELWATERDEEP_DIVE = "Level_Water_DeepDive";
    public const string LEVELWATERWAVE_RIDE = "Level_Water_WaveRide";
    public const string LEVELWATERHIGH_TIDE = "Level_Water_HighTide";
    public const string LEVELDYNAMICSSPLIT_PLATFORM = "Level_Dynamics_SplitPlatform";
    public const string LEVELDYNAMICSINTRO = "Level_Dynamics_Intro";
    public const string LEVELDYNAMICSSTEPS = "Level_Dynamics_Steps";
    public const string LEVELDYNAMICSTRIPLE_CRUSHER = "Level_Dynamics_TripleCrusher";
    public const string LEVELDYNAMICSMOVING_FLOOR = "Level_Dynamics_MovingFloor";
    public const string LEVELDYNAMICSWALL_PUSHER = "Level_Dynamics_WallPusher";
    public const string LEVELDYNAMICSFERRIS_WHEEL = "Level_Dynamics_FerrisWheel";
    public const string LEVELSWITCHCAPACITORINTRO = "Level_Switch_Capacitor_Intro";
    public const string LEVELSWITCHTRIPLE_PRESS = "Level_Switch_TriplePress";
    public const string LEVELLASERRECEIVERINTRO = "Level_Laser_Receiver_Intro";
    public const string LEVELLASERRECEIVERADVANCED = "Level_Laser_Receiver_Advanced";
    public const string LEVELLASERRECEIVERTHRU_FLOOR = "Level_Laser_Receiver_ThruFloor";
    public const string LEVELLASERRECEIVERGAP = "Level_Laser_Receiver_Gap";
    public const string LEVELLASERRECEIVERWIDE = "Level_Laser_Receiver_Wide";
    public const string LEVELLASERREFLECTORBLOCKINTRO = "Level_Laser_Reflector_Block_Intro";
    public const string LEVELLASERREFLECTORRECEIVERINTRO = "Level_Laser_Reflector_Receiver_Intro";
    public const string LEVELLASERREFLECTORBLOCKADVANCED = "Level_Laser_Reflector_Block_Advanced";
    public const string LEVELLASERREFLECTORCUT = "Level_Laser_Reflector_Cut";
    public const string LEVELLASERREFLECTORBOUNCAROO = "Level_Laser_Reflector_Bouncaroo";
    public const string LEVELLASERDYNAMICSCLIMB = "Level_Laser_Dynamics_Climb";
    /// <summary>
    /// This one has no group part, so Level_Ending splits into just two parts.
    /// </summary>
    public const string LEVELENDING = "Level_Ending";
    public const string LEVELROBOARCINTRO = "Level_Robo_Arc_Intro";
    public const string LEVELCAPSULEINTRO = "Level_Capsule_Intro";
    public const string LEVELROBOTETHERINTRO = "Level_Robo_Tether_Intro";
    public const string LEVELSPIKE_BALLPASS_THROUGH_WALL = "Level_SpikeBall_PassThroughWall";
    public const string LEVELDANGLERLIFT = "Level_Dangler_Lift";
    public const string LEVELWEBCUT_FREE = "Level_Web_CutFree";
    /// <summary>
    /// Test scenes start with Test_ rather than Level_, so a check for the Level_ prefix leaves
    /// them out.
    /// </summary>
    public const string TESTWATER_SIM = "Test_WaterSim";
    public const string LEVELARMULTILAYER = "Level_AR_Multilayer";
    /// <summary>
    /// Bonus scenes keep the Level_ prefix and put Bonus second, so a Level_ prefix check includes
    /// them along with the main levels.
    /// </summary>
    public const string LEVELBONUSLAVASINKER = "Level_Bonus_Lava_Sinker";
    public const string LEVELBONUSLAVAEVEN_TILTERS = "Level_Bonus_Lava_EvenTilters";
    public const string LEVELBONUSLAVAPILLARS = "Level_Bonus_Lava_Pillars";
    public const string LEVELBONUSWATERLAUNCHER = "Level_Bonus_Water_Launcher";
    public const string LEVELBONUSWATERENEMIES = "Level_Bonus_Water_Enemies";
    public const string LEVELBONUSWATERURCHIN_AVOID = "Level_Bonus_Water_UrchinAvoid";
    public const string LEVELBONUSSWITCHMOVING_SWITCHES = "Level_Bonus_Switch_MovingSwitches";
    public const string LEVELBONUSLAVATEETER = "Level_Bonus_Lava_Teeter";
    public const string LEVELBONUSSWITCHTRIPLE_PRESS = "Level_Bonus_Switch_TriplePress";
    public const string LEVELBONUSLASERSPINNER = "Level_Bonus_Laser_Spinner";
    public const string LEVELBONUSLASERELEVATOR = "Level_Bonus_Laser_Elevator";
    public const string LEVELBONUSLASERENEMY_SWEEP = "Level_Bonus_Laser_EnemySweep";
    /// <summary>
    /// AR scenes put AR second, as in Level_AR_Simple, Level_AR_TripleLayer and
    /// Level_AR_Multilayer.
    /// </summary>
    public const string LEVELARSIMPLE = "Level_AR_Simple";
    public const string LEVELARTRIPLE_LAYER = "Level_AR_TripleLayer";
    public const string TESTREASSEMBLER = "Test_Reassembler";
    /// <summary>
    /// The value has a space before the 1 and must be matched with that space.
    /// </summary>
    public const string LEVELLAVATESTER_1 = "Level_Lava_Tester 1";
    public const string LEVELDANGLERDYNAMIC_GAP = "Level_Dangler_DynamicGap";
}
