/*
 * Declares the result of a player stats load, which holds the loaded PlayerStats.
 */
using Com.Google.Android.Gms.Games.Stats;
using Com.Google.Android.Gms.Common.Api;

namespace Com.Google.Android.Gms.Games.Stats
{
	public partial interface Stats_LoadPlayerStatsResult : Com.Google.Android.Gms.Common.Api.Result
	{
		PlayerStats getPlayerStats();

	}
}
