// Stand-in for the Google Play Games plug-in and Google Mobile Services bindings: the shells src/GooglePlayGames and src/Com name.
namespace GooglePlayGames.Native.PInvoke
{
	public class PlatformConfiguration { }
}

namespace GooglePlayGames.BasicApi
{
	public class PlayGamesClientConfiguration { }
	public enum CommonStatusCodes { Success }
	public class PlayerStats { }
}

namespace Com.Google.Android.Gms.Common.Api
{
	public class Status { }
	public class GoogleApiClient { }
	public class PendingResult<R> { }
}

namespace Com.Google.Android.Gms.Games.Stats
{
	public class Stats_LoadPlayerStatsResultObject { }
}
