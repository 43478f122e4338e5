/*
 * Deserialises game settings and the level and planet tables once, on first access to instance,
 * from an embedded Globals.json. Field initialisers are the defaults for any setting the JSON
 * omits. After loading, each level's forward links are turned into backlinks on the linked levels.
 * Lookups search the lists by ID or scene name, and prefab properties load from Resources on every
 * access.
 */
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using UnityEngine;

/// <summary>
/// Read-mostly game settings and the level/planet table. Loaded on first use from the Globals.json
/// shipped with the game; prefabs come from Resources.
/// </summary>
public class Globals
{
	public static Globals instance {
		get {
			// Loads on first access only; later calls return the same object.
			if ( _instance == null ) {
				_instance = Load();
			}
			return _instance;
		}
	}
	private static Globals _instance = null;

	public static AudioLibrary audioLibrary {
		get {
			GameObject go = LoadPrefab( "Prefabs/AudioLibrary" );
			// The prefab is loaded again on every access, and the property is null if the prefab
			// or its component is missing.
			return go != null ? go.GetComponent< AudioLibrary >() : null;
		}
	}

	public static GameObject tatManagerPrefab { get { return LoadPrefab( "Prefabs/TatManager" ); } }

	public GameObject transitionCardPrefab { get { return LoadPrefab( "Prefabs/TransitionCard" ); } }
	public GameObject ARSystemPrefab { get { return LoadPrefab( "Prefabs/ARSystem" ); } }
	public GameObject electricityArcPrefab { get { return LoadPrefab( "Prefabs/ElectricityArc" ); } }

	public List< LevelData > levelData;
	public List< PlanetData > planetData;

	// Debug and cheats.
	public bool unlockAllLevels = false;
	public bool muteMusic = false;
	public bool disableInGameUI = false;
	public bool alwaysExitToLevelSelect = false;
	public bool forceAutoAdvance = false;
	public bool autoPlayNextLevel = false;

	// Input: one finger cuts, shifts and taps to undo; a shift locks the line on release.
	public InputSystem.ControlType controlType = InputSystem.ControlType.DoubleTouchPan;
	public bool twoTouchSplitting = false;
	public bool tapAnywhereUnsplit = true;
	public bool tapToToggleLineLock = false;
	public bool autoLockOnShiftRelease = true;
	public bool snapBackOvershiftedSplit = true;
	public bool stopTimeOnUnsplit = true;
	public bool consistentCutDirection = true;
	public bool handleOnOtherSide = false;
	public bool slideOtherSide = false;

	// Cutting.
	public float minimumPhysicsPolyArea = 0.01f;
	public bool enableSliverElimination = true;
	public float colliderSliverEliminationAngle = 0.95f;
	public float colliderSliverMaxDistFromIntersection = 0.1f;

	public float critterRandomIntroDelay = 0.5f;
	public float rtpcFadeoutDefault = 0.5f;

	static GameObject LoadPrefab( string path )
	{
		// The as cast gives null when the asset is missing or is not a GameObject.
		return Resources.Load( path ) as GameObject;
	}

	static Globals Load()
	{
		// IncludeFields is needed because the settings are public fields; the converter lets enums
		// appear by name in the JSON.
		JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };
		options.Converters.Add( new JsonStringEnumConverter() );
		Globals globals = JsonSerializer.Deserialize< Globals >( typeof( Globals ).Assembly.GetManifestResourceStream( "Globals.json" ), options );

		// Runs after the whole list is read, so any level can be linked to. Example: if level A
		// links to B, B gets a backlink to A.
		foreach ( LevelData ld in globals.levelData ) {
			foreach ( string link in ld.links ) {
				globals.GetLevelDataByID( link ).AddBacklink( ld.levelID );
			}
		}
		return globals;
	}

	public LevelData GetLevelDataByID( string levelID )
	{
		// List.Find returns null when no level matches.
		return levelData.Find( ld => ld.levelID == levelID );
	}

	public LevelData GetLevelDataBySceneName( string sceneName )
	{
		return levelData.Find( ld => ld.sceneName == sceneName );
	}

	public PlanetData GetPlanetByID( int id )
	{
		return planetData.Find( p => p.id == id );
	}

	public LevelData FirstLevel {
		get { return levelData[0]; }
	}

	public LevelData LastLevel {
		get { return GetLevelDataByID( GetLastLevelID() ); }
	}

	/// <summary>
	/// The last main level in progression order; winning it shows the ending.
	/// </summary>
	public string GetLastLevelID()
	{
		// FindLast takes the last Main entry in list order, so levels of other types after it are
		// passed over.
		return levelData.FindLast( ld => ld.type == LevelData.LevelType.Main ).levelID;
	}

	public LevelData GetFirstLevelOfPlanet( int planet )
	{
		// A planet's first and last levels follow the order of its levelIDs array.
		return GetLevelDataByID( GetPlanetByID( planet ).levelIDs[0] );
	}

	public LevelData GetLastLevelOfPlanet( int planet )
	{
		string[] ids = GetPlanetByID( planet ).levelIDs;
		return GetLevelDataByID( ids[ ids.Length - 1 ] );
	}
}
