/*
 * Works out a resource building's harvest state from its inventory item and static building data,
 * all in the constructor. The hourly rate comes from the building's level, and setting it also
 * derives a bonus rate from the currency entry's multiplier. The two rates added together
 * determine the capacity, the fill fraction and the two harvest times. The rates, capacity, fill
 * fraction and times all have private setters, and this class assigns them only in the
 * constructor.
 */
using System;
using GameShared;
using Newtonsoft.Json;
using Turbine;
using Turbine.ComponentModel;

namespace GameClient
{
	public class BuildingHarvestingModel : NotificationObject
	{
	    /// <summary>
	    /// Fraction of full capacity that must build up before the next harvest time is reached.
	    /// </summary>
	    private const float harvestableCapacity = 0.01f;

		private DateTime nextHarvestTime;
		private DateTime fullHarvestTime;
		private CurrencyModelEntry currEntry;
		private long currencyProductionPerHour;
		private float percentageFilled;
		private long bonusCurrencyProductionPerHour;

		public BuildingHarvestingModel( InventoryItem item, Building buildingData )
		{
			this.BuildingID = item.id;
			// Assigned before the rate because the rate's setter reads CurrEntry, which is looked
			// up only for a valid currency id.
			this.CurrencyDID = buildingData.CurrencyTypeProduced;
			this.CurrencyProductionPerHour = buildingData.GetCurrencyProductionRateForLevel( item.level );
			// bonus is listened by this class, it is set after above property
			long totalRate = this.CurrencyProductionPerHour + this.BonusCurrencyProductionPerHour;

			GameConstant harvestConstant = StaticDataProvider.Get<GameConstantTable>().Get( (long)ReservedDataID.GameConstantHarvestCapacityHours );
			// in hours
			var capacityTimeHour = (int)harvestConstant.Value;
			// Capacity is hours of storage times the combined rate; for example, 8 hours at 100
			// plus 20 bonus per hour gives 960.
			this.MaxCapacity = capacityTimeHour * totalRate;
			
			this.PercentageFilled = CalculatePercentageToCapacity( item.last_used, totalRate, this.MaxCapacity );
            float next = MaxCapacity*harvestableCapacity;
			// In that example, 1% of 960 is 9.6, truncated to 9, so the next harvest comes 9/120 =
			// 0.075 hours after last use and the full harvest 8 hours after.
			this.NextHarvestTime = CalculateHarvestTime( item.last_used, totalRate, (long)next );
			this.FullHarvestTime = CalculateHarvestTime( item.last_used, totalRate, this.MaxCapacity );
		}

		public DataID CurrencyDID { get; set; }

		public DateTime NextHarvestTime
		{
			get
			{
				return nextHarvestTime;
			}

			private set
			{
				this.SetProperty( ref this.nextHarvestTime, value, "NextHarvestTime" );
			}
		}

		public DateTime FullHarvestTime
		{
			get
			{
				return this.fullHarvestTime;
			}

			private set
			{
				this.SetProperty( ref this.fullHarvestTime, value, "FullHarvestTime" );
			}
		}

		public CurrencyModelEntry CurrEntry
		{
			get
			{
				// Fetched once from the currency model and cached; it stays null while the
				// currency id is invalid.
				if ( this.currEntry == null && this.CurrencyDID != DataID.Invalid )
				this.currEntry = ServiceProvider.Current.GetRequiredService<CurrencyModel>().GetOrCreateCurrencyEntry( (long)this.CurrencyDID );
				return this.currEntry;
			}
		}

		public long CurrencyProductionPerHour
		{
			get
			{
				return this.currencyProductionPerHour;
			}

			private set
			{
				this.SetProperty( ref this.currencyProductionPerHour, value, "CurrencyProductionPerHour" );
				// The bonus is the base rate times the currency's multiplier, truncated; a
				// multiplier of 0.2 on 100 gives 20.
				BonusCurrencyProductionPerHour = (long) ( this.CurrEntry.BonusMultiplier*this.CurrencyProductionPerHour );
			}
		}

		public float PercentageFilled
		{
			get
			{
				return this.percentageFilled;
			}
		
			private set
			{
				this.SetProperty( ref this.percentageFilled, value, "PercentageFilled" );
			}
		}

		public long BonusCurrencyProductionPerHour
		{
			get
			{
				return this.bonusCurrencyProductionPerHour;
			}

			private set
			{
				this.SetProperty( ref this.bonusCurrencyProductionPerHour, value, "BonusCurrencyProductionPerHour" );
			}
		}

		public long BuildingID { get; private set; }

		public long MaxCapacity { get; private set; }

		private static DateTime CalculateHarvestTime( DateTime lastUsed, long harvestPerHour, long capacity )
		{
			// Hours needed to reach the given amount at the given rate, added to the last-use
			// time.
			float timePassed = (float)capacity / harvestPerHour;
			return lastUsed + TimeSpan.FromHours( timePassed );
		}

		private static float CalculatePercentageToCapacity( DateTime lastUsed, long harvestPerHour, long capacity )
		{
			// find the elapsed time since last harvest
			float elapsedTime = (float)(DateTimeService.Current.UtcNow - lastUsed).TotalHours;

			// harvested currency
			float produced = elapsedTime * harvestPerHour;

			// percent to capacity
			float fillRate = produced / capacity;

			// Clamped to the range 0 to 1, so a last-use time in the future reads as empty and a
			// long wait reads as full.
			return Math.Max( 0, Math.Min( 1, fillRate ) );
		}
	}
}
