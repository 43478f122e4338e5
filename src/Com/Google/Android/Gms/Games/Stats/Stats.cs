using Com.Google.Android.Gms.Games.Stats;
using Com.Google.Android.Gms.Common.Api;

namespace Com.Google.Android.Gms.Games.Stats
{
	public partial interface Stats
	{
		/// <summary>
		/// Returns statistics for the currently logged in player.
		/// </summary>
		/// <param name="arg_GoogleApiClient_1">Google API Client.</param>
		/// <param name="arg_bool_2">Whether authentication is required.</param>
		Com.Google.Android.Gms.Common.Api.PendingResult<Stats_LoadPlayerStatsResultObject> loadPlayerStats(Com.Google.Android.Gms.Common.Api.GoogleApiClient arg_GoogleApiClient_1, bool arg_bool_2);

	}
}
