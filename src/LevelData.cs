/*
 * Serializable description of one level: its scene, ID, forward and back links, placement and
 * critter counts. AddBacklink appends to the backlink array, and NextLevelDisplayName resolves the
 * first forward link through Globals.
 */
using System;

[ Serializable ]
public class LevelData
{
	public enum LevelType
	{
		Main,
		Bonus
	}

	public string       sceneName;
	public string       sceneGUID;
	public string       levelID;

	public string[]     links;
	public string[]     backlinks;

	public bool         locked    = false;
	/// <summary>
	/// GameModel.FarthestUnlockedLevel skips link targets whose index is negative.
	/// </summary>
	public int          index;
	public int          bonusIndex;
	public int          planetID  = 0;

	public LevelType    type      = LevelType.Main;

	public string       displayName;

	public int          numCritters  = 0;    // Total num critters in this level.

	public int          numBlueCritters   = 0;
	public int          numOrangeCritters = 0;
	public int          numRedCritters    = 0;

    public int          numRoboCritters   = 0;

	/// <summary>
	/// Grows the array by one, keeping order: ["a"] plus "b" gives ["a","b"]; duplicates are not
	/// filtered.
	/// </summary>
	public void AddBacklink( string levelID )
	{
		if ( backlinks == null ) {
			backlinks = new string[]{ levelID };
			return;
		}

		string[] newBacklinks = new string[ backlinks.Length + 1 ];
		
		// Copy backlinks into new array.
		Array.Copy( backlinks, newBacklinks, backlinks.Length );
		
		// Add new backlink by internalID.
		newBacklinks[ backlinks.Length ] = levelID;
		
		// Switcheroo!
		backlinks = newBacklinks;
	}

    public string NextLevelDisplayName
    {
        // Only links[0] is used; no links or an unknown ID gives an empty string.
        get {
            if ( links.Length > 0 ) {
                LevelData ld = Globals.instance.GetLevelDataByID( links[0] );
                if ( ld != null ) {
                    return ld.displayName;
                }
            }

            return string.Empty;
        }
    }
}
