/*
 * Describes each achievement by its per-platform IDs and adds every instance to a shared static
 * list as it is constructed, so the static fields below fill the table that GetByID searches.
 * Progress goes through Unity's Social API using the GPGS ID, and only while the local user is
 * authenticated.
 */
using UnityEngine;
using System.Collections.Generic;

public class Achievements
{
	/// <summary>
	/// Its position above the achievement fields matters: static initializers run in text order, so
	/// this null assignment runs before the constructors add to the list, and placed after them it
	/// would reset the filled list.
	/// </summary>
	private static List< AchievementData > ACHIEVEMENT_LIST = null;

	public class AchievementData
	{
		public AchievementID   achievementID;
		public string          gamecenterID;
		public string          gpgsID;
		public string          steamID;

		public AchievementData( AchievementID achievementID, string gamecenterID, string gpgsID, string steamID )
		{
			this.achievementID = achievementID;
			this.gamecenterID  = gamecenterID;
			this.gpgsID        = gpgsID;
			this.steamID       = steamID;
			
			Validate();

			if ( ACHIEVEMENT_LIST == null ) {
				ACHIEVEMENT_LIST = new List< AchievementData >( 8 );
			}

			ACHIEVEMENT_LIST.Add( this );
		}

		/// <summary>
		/// Converts a count to a percentage clamped to 0 to 100; for example 3 of 5 gives 0.6 * 100
		/// = 60.
		/// </summary>
		public void Progress( int current, int total )
		{
			Progress( Mathf.Clamp01( (float)current / (float)total ) * 100.0 );
		}
		
		/// <summary>
		/// When the user is not signed in, the report is dropped with a log message.
		/// </summary>
		public void Progress( double progress )
		{
			if ( Social.localUser.authenticated ) {
				Social.ReportProgress( gpgsID, progress, OnCallback );
			} else {
				Debug.Log( "Achievement failed. localUser not authenticated." );
			}
		}

		private void OnCallback( bool status ) 
		{
			if ( !status ) {
			}
		}

		/// <summary>
		/// Checks only the GPGS ID, the one Progress sends; null Steam IDs pass.
		/// </summary>
		private void Validate()
		{
			if ( this.gpgsID == null ) {
				Debug.LogError( "GPGS ID for Achievement '" + achievementID + "' is null!" );
			}
		}
	}

	public Achievements ()
	{
	}

	/// <summary>
	/// Linear search returning the first entry with the ID, or null when none matches.
	/// </summary>
	public static AchievementData GetByID( AchievementID id )
	{
		foreach ( AchievementData ad in ACHIEVEMENT_LIST ) {
			if ( ad.achievementID == id ) {
				return ad;
			}
		}

		return null;
	}

	public static AchievementData 		COMPLETE_PLANET_ONE = new AchievementData( 
		AchievementID.CompleteForestPlanet, 
		"planet_1",
		"GPGS_ACHIEVEMENT_ID_PLANET_ONE",
		null
		);

	public static AchievementData 		COMPLETE_PLANET_LAVA = new AchievementData( 
		AchievementID.CompleteLavaPlanet, 
		"planet_lava",
		"GPGS_ACHIEVEMENT_ID_PLANET_LAVA",
		null
		);

	public static AchievementData 		COMPLETE_PLANET_WATER = new AchievementData( 
		AchievementID.CompleteWaterPlanet, 
		"planet_water",
		"GPGS_ACHIEVEMENT_ID_PLANET_WATER",
		null
		);

	public static AchievementData 		COMPLETE_PLANET_DESERT = new AchievementData( 
		AchievementID.CompleteDesertPlanet, 
		"planet_desert",
		"GPGS_ACHIEVEMENT_ID_PLANET_DESERT",
		null
		);

	public static AchievementData 		COMPLETE_PLANET_TECH = new AchievementData( 
		AchievementID.CompleteTechPlanet, 
		"planet_tech",
		"GPGS_ACHIEVEMENT_ID_PLANET_TECH",
		null
		);

	public static AchievementData 		CREDITS_GAME = new AchievementData( 
		AchievementID.CreditsGame, 
		"credits_game",
		"GPGS_ACHIEVEMENT_ID_CREDITS_GAME",
		null
		);
}
