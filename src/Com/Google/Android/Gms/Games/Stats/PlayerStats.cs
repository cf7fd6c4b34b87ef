/*
 * Interface exposing player statistics: session counts and lengths, days since last played, number
 * of purchases, and float percentiles, probabilities and a 28-day spend figure.
 */
using Com.Google.Android.Gms.Common.Api;

namespace Com.Google.Android.Gms.Games.Stats
{
    public interface PlayerStats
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
