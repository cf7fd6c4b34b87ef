/*
 * Computes how much currency a building has produced since it was last harvested: the per-hour
 * rate for its level times the hours elapsed, truncated to a whole number.
 */
using System;
using Turbine;

namespace GameShared
{
	public static class HarvestCalculator
	{
		public static long CalculateHarvestAmount(Building building, long level, DateTime last_used)
		{
			// Resolves the clock from the current service provider and defers to the overload
			// below.
			return CalculateHarvestAmount(building, level, last_used, ServiceProvider.Current.GetRequiredService<DateTimeService>());
		}

		public static long CalculateHarvestAmount(Building building, long level, DateTime last_used, IDateTimeService dateTimeService)
		{
			long ratePerHr = building.GetCurrencyProductionRateForLevel(level);
			// The cast truncates toward zero, so 100 per hour over 20 minutes gives 33, and a
			// last_used later than now gives a negative amount.
			long harvestAmount = (long)(ratePerHr * (dateTimeService.UtcNow - last_used).TotalHours);
			return harvestAmount;
		}
	}
}
