/*
 * Declares the player statistics read from Google Play Games services, including session counts,
 * play recency, purchase counts, churn probability and spending predictions, with one getter for
 * each statistic.
 */
using Com.Google.Android.Gms.Games.Stats;

namespace Com.Google.Android.Gms.Games.Stats
{
	/// <summary>
	/// Interface representing a PlayerStats.
	/// </summary>
	public partial interface PlayerStats
	{
		float getAverageSessionLength();

		float getChurnProbability();

		int getDaysSinceLastPlayed();

		int getNumberOfPurchases();

		int getNumberOfSessions();

		float getSessionPercentile();

		float getSpendPercentile();

		float getSpendProbability();

		float getHighSpenderProbability();

		float getTotalSpendNext28Days();

	}
}
