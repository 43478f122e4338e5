/*
 * Holds the player's saved progress and settings in a lazily created singleton backed by a
 * UserProfile JSON document. Settings are properties over named keys with defaults; completed
 * levels and revealed bonus planets are JSON sub-objects that Init loads or creates. Progress
 * queries check those sets against the level and planet tables in Globals, and completing a level
 * reports the owning planet's achievement through Achievements. A migration handler upgrades older
 * saved data once per profile.
 */
using System.Collections.Generic;
using UnityEngine;
using MiniJSON;

public class GameModel
{
    /// <summary>
    /// Creates the model, and so loads the profile, on first access.
    /// </summary>
    public static GameModel instance {
        get {
            if( _instance == null ) {
                _instance = new GameModel();
            }
            return _instance;
        }
    }
    private static GameModel _instance = null;

    public GameModel()
    {
        // Registered before Init so the handler is in place when the profile is first loaded.
        UserProfile.MigrationHandler = this.MigrationHandler;
        Init();
    }

    public const string PROFILE_FILENAME = "lock_icon.png";

	private UserProfile userProfile;

    /// <summary>
    /// Key sets: a level or planet counts as completed or revealed when its ID is present, whatever
    /// value is stored.
    /// </summary>
    private MiniJSON.JsonObject completedLevels;
    private MiniJSON.JsonObject revealedBonusPlanets;

    public bool ARMode;
    private bool allowRecording;

    public static bool startedFromTitle = false;

    #region Accessors

    public UserProfile UserProfile { get { return userProfile; } }


    /// <summary>
    /// Setters that call ForceSave, like this one, save at once; the others only change in-memory
    /// data until the next save.
    /// </summary>
    public bool HasVisitedAR {
        get {
            return userProfile.data.GetBool("clickedAR", false);
        }
        set {
            userProfile.data.SetBool("clickedAR", value);
            ForceSave();
        }
    }

    public bool AllowRecording {
        get {
            return allowRecording; 
        }
        set {
            allowRecording = value;
        }
    }

	public bool EnableHaptics
	{
        get {
            return userProfile.data.GetBool("enableHaptics", true);
        }
        set {
            userProfile.data.SetBool("enableHaptics", value);
        }

	}

    public bool SignedOut {
        get {
            return userProfile.data.GetBool("signedOut", false);
        } 
        set {
            userProfile.data.SetBool("signedOut", value);
        }
    }

	public bool MuteMusic
	{
        get {
            return userProfile.data.GetBool("muteMusic", false);
        } 
        set {
            userProfile.data.SetIntBool("muteMusic", value);
        }
	}

	public bool MuteSFX
	{
        get {
            return userProfile.data.GetBool("muteSFX", false);
        } 
        set {
            userProfile.data.SetIntBool("muteSFX", value);
        }
	}

    public bool BatterySaver {
        get {
            // With no stored choice, the default follows whether the device is flagged as
            // low-performance.
            return userProfile.data.GetBool("batterySaver", this.BatterySaverDefault);
        }
        set {
            userProfile.data.SetBool("batterySaver", value);
        }
    }

    private bool BatterySaverDefault {
        get {
            return DeviceUtil.IsLowPerfDevice;
        }
    }

    public string TwitchChannel {
        get {
            return userProfile.data.GetString("twitchChannel", string.Empty);
        }
        set {
            userProfile.data.SetString("twitchChannel", value);
        }
    }

    public bool HasWatchedCredits {
        get {
            return userProfile.data.GetBool("hwc", false);
        }
        set {
            userProfile.data.SetBool("hwc", value);
        }
    }

    /// <summary>
    /// Sums the chosen colour's count over completed Main levels only; bonus levels are skipped,
    /// and any type other than Blue, Red or Orange yields 0.
    /// </summary>
    public int NumCrittersCollectedOfType( WalkyDude.Type type = WalkyDude.Type.Blue )
    {
        int count = 0;

        List< LevelData > levels = Globals.instance.levelData;
        for ( int i = 0; i < levels.Count; ++i ) {  
            LevelData ld = levels[i];
            if ( ld.type != LevelData.LevelType.Main ) {
                continue;
            }

            if ( HasCompletedLevel( ld.levelID ) ) {
                if ( type == WalkyDude.Type.Blue ) {
                    count += ld.numBlueCritters;
                } else if ( type == WalkyDude.Type.Red ) {
                    count += ld.numRedCritters;
                } else if ( type == WalkyDude.Type.Orange ) {
                    count += ld.numOrangeCritters;
                }
            }
        }

        return count;
    }

    /// <summary>
    /// Counts the planet's listed level IDs found in the completed set, so 3 done on a 5-level
    /// planet gives 3.
    /// </summary>
    public int NumLevelsCompleted( int planetID )
    {
        int count = 0;

        PlanetData planet = Globals.instance.GetPlanetByID( planetID );
        for ( int i = 0; i < planet.levelIDs.Length; ++i ) {
            string levelID = planet.levelIDs[i];
            if ( HasCompletedLevel( levelID ) ) {
                ++count;
            }
        }

        return count;
    }

    public int NumCrittersCollected()
    {
        int count = 0;

        List< LevelData > levels = Globals.instance.levelData;
        for ( int i = 0; i < levels.Count; ++i ) {  
            LevelData ld = levels[i];
            if ( ld.type != LevelData.LevelType.Main ) {
                continue;
            }

            if ( HasCompletedLevel( ld.levelID ) ) {
                count += ld.numCritters;
            }
        }

        return count;
    }

	public bool HasCreditsAchievement
	{
        get {
            return userProfile.data.GetBool("credAchi", false);
        }
        set {
            userProfile.data.SetBool("credAchi", value);
            ForceSave();
        }
	}

	public bool HasAskedForReview
	{
        get {
            return userProfile.data.GetBool("asked_for_review", false);
        } 
        set {
            userProfile.data.SetBool("asked_for_review", value);
            ForceSave();
        }
	}

    #endregion

    // State of the game. Because there's only one instance of the game model
    // throughout the app lifecycle and many objects want to know what should
    // happen and what they should do, we can centralize all game states and 
    // their associated data here.

    public void OnTitleStart()
    {
	}
	
    /// <summary>
    /// Loads the profile, then binds the two key sets, creating and storing empty ones when absent;
    /// calling it again reuses the profile object and reloads.
    /// </summary>
    public void Init()
    {
        if( userProfile == null ) {
    		userProfile = new UserProfile( PROFILE_FILENAME );
		}
    	userProfile.Load();

        if ( !userProfile.data.Contains( "completed_levels" ) ) {
            this.completedLevels = new MiniJSON.JsonObject( new Dictionary< string, object >() );
            userProfile.data.SetObject( "completed_levels", this.completedLevels );
        } else {
            this.completedLevels = userProfile.data.GetObject( "completed_levels" );
        }

        if ( !userProfile.data.Contains( "revealed_planets" ) ) {
            this.revealedBonusPlanets = new MiniJSON.JsonObject( new Dictionary< string, object >() );
            userProfile.data.SetObject( "revealed_planets", this.revealedBonusPlanets );
        } else {
            this.revealedBonusPlanets = userProfile.data.GetObject( "revealed_planets" );
            // A stored entry without a dictionary is replaced by a fresh empty set so later
            // Contains and SetIntBool calls have something to work on.
            if ( this.revealedBonusPlanets.dictionary == null ) { // Okay, this could happen.
                this.revealedBonusPlanets = new MiniJSON.JsonObject( new Dictionary< string, object >() );   
                userProfile.data.SetObject( "revealed_planets", this.revealedBonusPlanets );
            }
        }
    }

    public void ForceSave()
    {
        userProfile.Save();
    }

    public bool HasCompletedLevel( string levelID )
    {
        return ( this.completedLevels.Contains( levelID ) );
    }

    public bool HasCompletedFirstLevel
    {
        get {
            return HasCompletedLevel( Globals.instance.FirstLevel.levelID );
        }
    }

    public bool HasCompletedLastLevel
    {
        get {
            return HasCompletedLevel( Globals.instance.LastLevel.levelID );
        }
    }

    public bool HasUnlockedBonusLevels
    {
        get {
            return userProfile.data.GetBool( "unlockedBonus", false );
        } set {
            userProfile.data.SetBool( "unlockedBonus", value );
            ForceSave();
        }
    }

    public void MarkBonusPlanetRevealed( int planetID, bool forceSave = true )
    {
        // Adds the key only once; the save still runs by default even if the planet was already
        // revealed.
        if ( !this.revealedBonusPlanets.Contains( planetID.ToString() ) ) {
            this.revealedBonusPlanets.SetIntBool( planetID.ToString(), true );
        }

        if ( forceSave ) {
            ForceSave();
        }
    }

    public bool IsBonusPlanetRevealed( int planetID )
    {
        return this.revealedBonusPlanets.Contains( planetID.ToString() );
    }

    public void CompleteLevel( string levelID, bool save = true )
    {
        LevelData levelData = Globals.instance.GetLevelDataByID( levelID );

        // Unknown IDs are ignored and nothing is saved.
        if ( levelData == null ) {
            return;
        }

        this.completedLevels.SetIntBool( levelID, true );

        // Runs after the level is marked so the count it reports includes this level.
        CheckPlanetAchievement( levelData.planetID );

        if ( save ) {
            userProfile.Save();
        }
    }

    void CheckPlanetAchievement( int planetID )
    {
        PlanetData planet = Globals.instance.GetPlanetByID( planetID );
        if ( planet == null || !planet.hasAchievement ) {
            return;
        }

        int numLevelsCompleted = NumLevelsCompleted( planetID );
        int totalLevels        = planet.levelIDs.Length;

        // Reports the fraction done, e.g. 3 of 5 levels sends 60; nothing is sent while no level
        // of the planet is complete.
        if ( numLevelsCompleted > 0 && totalLevels > 0 ) {
            Achievements.AchievementData ad = Achievements.GetByID( planet.completeAchievement );
            ad.Progress( numLevelsCompleted, totalLevels );
        }
    }

    /// <summary>
    /// Re-sends progress for every planet with an achievement from the stored completion state.
    /// </summary>
    public void CheckAllAchievements()
    {
        foreach ( PlanetData planet in Globals.instance.planetData ) {
            if ( planet.hasAchievement ) {
                CheckPlanetAchievement( planet.id );
            }
        }
    }

    /// <summary>
    /// Called after completed levels have been loaded. Returns farthest unlocked level.
    /// </summary>
    /// <returns>The farthest unlocked level.</returns>
    public string FarthestUnlockedLevel()
    {
        // Completed levels are gathered in Globals order, then walked from the last backwards,
        // returning the first link whose target has a non-negative index. If B is the latest
        // completed level and links to C with index 2, C is returned; with no match, the first
        // level in the table is used.
        List< LevelData > completedLevels = new List< LevelData >();
        foreach ( LevelData ld in Globals.instance.levelData ) {
            if ( HasCompletedLevel( ld.levelID ) ) {
                completedLevels.Add( ld );
            }
        }

        for ( int i = ( completedLevels.Count - 1 ); i >= 0; --i ) {
            LevelData ld = completedLevels[i];
            if ( ld.links.Length > 0 ) {
                foreach ( string l in ld.links ) {
                    LevelData nextLevel = Globals.instance.GetLevelDataByID( l );
                    if ( nextLevel.index >= 0 ) { // Checking for index so that we can lock bonus levels using links.
                        return nextLevel.levelID;
                    }
                }
            }
        }

        return Globals.instance.levelData[0].levelID; // Start level.
    }

    private bool MigrationHandler( Dictionary< string, object > data )
    {
        // Wraps the raw loaded dictionary; the migration_1 flag makes the steps below run once per
        // profile.
        JsonObject jo = new JsonObject( data );

        // Fix corrupted file version. Can be removed after enough versions pass.
        if ( !jo.Contains( "migration_1" ) ) {
            Debug.Log( "Running migration_1" );

            if ( jo.Contains( "completed_levels" ) ) {
                JsonObject levels = jo.GetObject( "completed_levels" );
               
                string fromLevelID = "qu";
                string toLevelID   = "Cg";
                string newLevelID  = "Yi";

                // The new key is only added when both of the other two IDs are already present.
                if ( levels.Contains( fromLevelID ) && levels.Contains( toLevelID ) ) {
                    Debug.LogWarning( "Successfully migrated level '" + newLevelID + "'" );
                    levels.SetIntBool( newLevelID, true );
                }
            }

            if ( jo.Contains( "revealed_planets" ) ) {
                JsonObject bonusPlanets = jo.GetObject( "revealed_planets" );
                // Applied only when the stored revealed set has a dictionary; a null one is left
                // for Init to replace.
                if ( bonusPlanets.dictionary != null ) {
                    Debug.LogWarning( "forced reveal of final bonus moon" );
                    bonusPlanets.SetIntBool( "104", true );
                }
            }

            jo.SetIntBool( "migration_1", true );
        }

        return true;
    }

    public void ResetData()
    {
        // Replaces all saved data, settings and migration flag included, with an empty object and
        // saves it; Init then reloads and recreates empty key sets so the cached fields no longer
        // refer to the old data.
        userProfile.data = new JsonObject( new Dictionary< string, object >() );
        userProfile.Save();
        Init();
    }
}
