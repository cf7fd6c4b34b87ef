/*
 * Builds the bindable state for a scout report panel from the ScoutReportEvent carried by the
 * current ScoutMessage. Refresh wraps the whole update in changing and changed notifications for a
 * fixed list of property names. When the event has an error code, it shows only a localized
 * failure; otherwise it fills resources, defender troops and traps from the event's Details and
 * Metadata and resets the rally and reinforcement values. Defender troops go through the nested
 * CommonScoutPlayerInfo, which sorts entries by combat class. Amounts are shown through
 * ItemAmountAndPercent, which appends a ± variance percentage, and both branches set the map
 * Location from the event's location center.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Turbine;
using Turbine.Collections;
using Turbine.ComponentModel;
using GameShared.Combat;
using GameShared;
using GameShared.Map;
using GameShared.Player;
using Turbine.WebUtils;
using Turbine.Mgp;

namespace GameClient
{
	public class ScoutMessagePanelView : GenericMessagePanelView
	{
		
		/// <summary>
		/// Rebuilt on each refresh with only the currencies listed in CurrencyDIDs, in that array's
		/// order.
		/// </summary>
		protected NotifyList<ItemAmountAndPercent> resources = new NotifyList<ItemAmountAndPercent>();

		public NotifyList<ItemAmountAndPercent> Resources
		{
			get { return resources; }
		}
		
		public string WallHealthString
		{
			get
			{ 
				// The localized WALL_HEALTH format receives the current value as its first
				// argument and the max as its second; without Details or CityDefense the text is
				// empty.
				if (EventData.Details != null && EventData.Details.CityDefense != null)
					return string.Format(LocalizationService.Current.Get("WALL_HEALTH"), EventData.Details.CityDefense.Current, EventData.Details.CityDefense.Max); 
				else
					return string.Empty; 
			}
		}

		public float WallHealthPercent
		{
			get
			{
				// Both values are cast to float before dividing, so 300 of 1200 gives 0.25 rather
				// than an integer 0; without defense data this is 0.
				if (EventData.Details != null && EventData.Details.CityDefense != null)
					return (float)EventData.Details.CityDefense.Current / (float)EventData.Details.CityDefense.Max;
				else
					return 0;
			}
		}


		protected CommonScoutPlayerInfo troopInfo = new CommonScoutPlayerInfo();		
		public CommonScoutPlayerInfo TroopInfo
		{
			get { return troopInfo; }
		}		
		
		protected NotifyList<TroopEntry> trapsList = new NotifyList<TroopEntry>();
		public NotifyList<TroopEntry> TrapsList
		{
			get { return trapsList; }
		}
		
		/// <summary>
		/// Sum of all trap counts in Details.Traps, reset to 0 and recomputed on each city-details
		/// fill.
		/// </summary>
		protected long totalTraps = 0;
		public long TotalTraps
		{
			get { return totalTraps; }
			set { SetProperty(ref totalTraps, value); }
		}
	
		/// <summary>
		/// FillOutCityDetails empties this list and the other three buff lists on each refresh;
		/// nothing in this class adds to them.
		/// </summary>
		public NotifyList<ItemAmountAndPercent> generalBuffs = new NotifyList<ItemAmountAndPercent>();
		public NotifyList<ItemAmountAndPercent> GeneralBuffs
		{
			get { return generalBuffs; }
		}
		
		protected NotifyList<ItemAmountAndPercent> infantryBuffs = new NotifyList<ItemAmountAndPercent>();
		public NotifyList<ItemAmountAndPercent> InfantryBuffs
		{
			get { return infantryBuffs; }
		}
		
		protected NotifyList<ItemAmountAndPercent> calvaryBuffs = new NotifyList<ItemAmountAndPercent>();
		public NotifyList<ItemAmountAndPercent> CalvaryBuffs
		{
			get { return calvaryBuffs; }
		}
		
		protected NotifyList<ItemAmountAndPercent> siegeBuffs = new NotifyList<ItemAmountAndPercent>();
		public NotifyList<ItemAmountAndPercent> SiegeBuffs
		{
			get { return siegeBuffs; }
		}
		
		/// <summary>
		/// FillOutRallyStats sets this and MaximumCapacityTroops back to 0 on every successful
		/// refresh.
		/// </summary>
		protected long maximumPlayers = 0;
		public long MaximumPlayers
		{
			get { return maximumPlayers; }
			set { SetProperty(ref maximumPlayers, value); }
		}
		
		protected long maximumCapacityTroops = 0;
		public long MaximumCapacityTroops
		{
			get { return maximumCapacityTroops; }
			set { SetProperty(ref maximumCapacityTroops, value); }
		}
		
		protected long ralliedPlayers = 0;
		public long RalliedPlayers
		{
			get { return ralliedPlayers; }
			set { SetProperty(ref ralliedPlayers, value); }
		}
		
		protected long ralliedTroops = 0;
		public long RalliedTroops
		{
			get { return ralliedTroops; }
			set { SetProperty(ref ralliedTroops, value); }
		}
		
		protected NotifyList<CommonScoutPlayerInfo> rallyPlayers = new NotifyList<CommonScoutPlayerInfo>();
		public NotifyList<CommonScoutPlayerInfo> RallyPlayers
		{
			get { return rallyPlayers; }
		}
		
		/// <summary>
		/// FillOutReinforcements replaces this with a new empty instance instead of raising a
		/// change for it.
		/// </summary>
		protected ItemAmountAndPercent totalReinforcementTroops = new ItemAmountAndPercent();
		public ItemAmountAndPercent TotalReinforcementTroops
		{
			get { return totalReinforcementTroops; }
		}
		
		protected NotifyList<CommonScoutPlayerInfo> reinforcementPlayers = new NotifyList<CommonScoutPlayerInfo>();
		public NotifyList<CommonScoutPlayerInfo> ReinforcementPlayers
		{
			get { return reinforcementPlayers; }
		}
		
		/// <summary>
		/// Holds the localized no-troops text only when Details lists no defenders, TotalDefenders
		/// is 0 and DefenderVariance is above 0; otherwise it is empty.
		/// </summary>
		protected string noTroopsString = string.Empty;
		public string NoTroopsString
		{
			get { return noTroopsString; }
			set { SetProperty(ref noTroopsString, value); }
		}

		protected string errorString = string.Empty;
		public string ErrorString
		{
			get { return errorString; }
			set { SetProperty(ref errorString, value); }
		}

		protected string titleString = string.Empty;
		public string TitleString
		{
			get { return titleString; }
			set { SetProperty(ref titleString, value); }
		}

		/// <summary>
		/// Uses an as-cast, so if Message is not a ScoutMessage the cast yields null and reading
		/// EventData throws NullReferenceException.
		/// </summary>
		public ScoutReportEvent EventData
		{
			get { return (Message as ScoutMessage).EventData; }
		}

		protected override void Refresh()
		{
			base.Refresh();
			// Raising changing for every name in PropertiesToUpdate before any list is touched,
			// and changed only at the end, lets listeners treat the whole refresh as one change.
			RaisePropertyChanges(false);

			// FillOutErrorString also sets TitleString; a true result means only the error view is
			// filled and the detail lists keep whatever they held before.
			bool showUnknown = FillOutErrorString();
			if (!showUnknown)
			{
				FillOutResources();
				FillOutCityDetails();
				FillOutRallyStats();
				FillOutActiveRally();
				FillOutReinforcements();
			}
			else
			{
				//We have an error string, so we're not going to show all the details
				MapCoord target = EventData.Location.Center;
				// Error reports still get the target's map position, just as FillOutCityDetails
				// sets it for a successful report.
				Location = new UnityEngine.Vector2(target.x, target.y);
			}

			RaisePropertyChanges(true);
		}

		private void FillOutResources()
		{
			// A currency missing from the Resources dictionary is skipped rather than shown as
			// zero, and every entry gets the same report-wide ResourceVariance.
			ItemTable itemTable = StaticDataProvider.Get<ItemTable>();
			Resources.Clear();
			if (EventData.Details != null && EventData.Details.Resources != null)
			{
				foreach (DataID dataId in CurrencyDIDs)
				{				
					long amount;
					if (EventData.Details.Resources.TryGetValue(dataId, out amount))
						Resources.Add(new ItemAmountAndPercent(itemTable.Get(dataId), amount, (float)EventData.Details.ResourceVariance));
				}
			}
		}

		private void FillOutCityDetails()
		{
			TroopLookupService ts = Turbine.ServiceProvider.Current.GetService<TroopLookupService>();

			// The Details fields are read only when the owner is found and Details is present.
			if (EventData.Metadata != null && EventData.Details != null && EventData.Metadata.Owners.ContainsKey(EventData.Target))
				TroopInfo.UpdateData(EventData.Metadata.Owners[EventData.Target], EventData.Details.Defenders, EventData.Details.TotalDefenders, EventData.Target, (float)EventData.Details.DefenderVariance);
			else
				TroopInfo.ClearData();
			
			if (EventData.Details != null)
			{
				// For example, with no defender entries, TotalDefenders 0 and DefenderVariance
				// 0.1, the no-troops text is shown; with variance 0, it is cleared.
				if (EventData.Details.Defenders == null || EventData.Details.Defenders.Count == 0)
					if (EventData.Details.TotalDefenders == 0 && EventData.Details.DefenderVariance > 0)
						NoTroopsString = LocalizationService.Current.Get ("SCOUT_REPORT_NO_TROOPS_STRING");
					else
						NoTroopsString = string.Empty;
				else
					NoTroopsString = string.Empty;
			}
			else
				NoTroopsString = string.Empty;

			// Reset before the loop so that a repeated refresh does not add to the previous total
			// or list.
			TotalTraps = 0;
			TrapsList.Clear();

			if (EventData.Details != null && EventData.Details.Traps != null)
			{					
				// Trap keys are numeric IDs mapped to DataIDs through DataIDService. Each entry
				// takes the count cast to int, while TotalTraps adds the full long; for example,
				// traps of 50 and 25 give two entries and TotalTraps 75.
				foreach (KeyValuePair<long, long> trap in EventData.Details.Traps)
				{
					DataID trapDID = DataIDService.Current.GetDataIDByID(trap.Key);
					TrapsList.Add (new TroopEntry(ts.GetCombatUnitForID(trapDID), (int)trap.Value, (float)EventData.Details.TrapVariance));
					TotalTraps += trap.Value;
				}
			}

			GeneralBuffs.Clear();
			InfantryBuffs.Clear();
			CalvaryBuffs.Clear();
			SiegeBuffs.Clear();

			MapCoord target = EventData.Location.Center;
			Location = new UnityEngine.Vector2(target.x, target.y);
		}
		
		private void FillOutRallyStats()
		{
			// Rally capacity is only reset here, never filled from the event.
			MaximumPlayers = 0;
			MaximumCapacityTroops = 0;
		}
		
		private void FillOutActiveRally()
		{
			// The active rally counts and player list are reset and left empty.
			RalliedPlayers = 0;
			RalliedTroops = 0;
			RallyPlayers.Clear();
		}
		
		private void FillOutReinforcements()
		{
			totalReinforcementTroops = new ItemAmountAndPercent();
			ReinforcementPlayers.Clear();
		}

		/// <summary>
		/// Returns whether an error replaces the report. A null or empty code sets the normal title
		/// and returns false. A known code sets the fail title and its localized message and
		/// returns true. An unknown code is thrown, caught just below and passed to
		/// CommonErrorHandler, so the method returns true with the fail title and an empty
		/// ErrorString.
		/// </summary>
		private bool FillOutErrorString()
		{
			// Cleared first so that an error from a previously shown message does not remain after
			// the panel is reused.
			ErrorString = string.Empty;

			if (string.IsNullOrEmpty(EventData.ErrorCode))
			{
				TitleString = LocalizationService.Current.Get("SCOUT_REPORT_TITLE");
				return false;
			}

			TitleString = LocalizationService.Current.Get("SCOUT_REPORT_FAIL_TITLE");

			try
			{
				switch (EventData.ErrorCode)
				{
					case "ERROR_NO_DEST_NODE":											
						// Like the other known codes this returns true, so only the error is shown.
						ErrorString = LocalizationService.Current.Get("SCOUT_REPORT_FAIL_NO_DEST_NODE");						
						return true;
					case "ERROR_ALLIED":
						ErrorString = LocalizationService.Current.Get("SCOUT_REPORT_FAIL_ALLIED");
						return true;
					case "ERROR_INVALID_DEST":
						ErrorString = LocalizationService.Current.Get("SCOUT_REPORT_FAIL_INVALID_DEST");
						return true;
					default:
						throw new InvalidOperationException("Scout Message returned an error string: " + EventData.ErrorCode);
				}
			}
			catch (Exception ex)
			{
				CommonErrorHandler.Handle(ex);
				return true;
			}

			return false;
		}

		/// <summary>
		/// Only these names get the paired notifications from RaisePropertyChanges; every other
		/// property relies on its own SetProperty notification.
		/// </summary>
		private static readonly string[] PropertiesToUpdate = new string[] 
		{ 
			"WallHealthString", 
			"WallHealthPercent", 
			"Resources", 
			"TrapsList", 
			"GeneralBuffs", 
			"CalvaryBuffs", 
			"RallyPlayers", 
			"ReinforcementPlayers" 
		};

		/// <summary>
		/// The order here sets the display order of Resources.
		/// </summary>
		private static readonly DataID[] CurrencyDIDs = new DataID[] 
		{
			ReservedDataID.CurrencyFood,
			ReservedDataID.CurrencyWood,
			ReservedDataID.CurrencyStone,
			ReservedDataID.CurrencyIron
		};
		
		/// <summary>
		/// False raises PropertyChanging for each listed name, true raises PropertyChanged; Refresh
		/// calls it once each way, around all the fill steps.
		/// </summary>
		private void RaisePropertyChanges(bool hasChanged)
		{
			foreach (string property in PropertiesToUpdate)
			{
				if (hasChanged)
					RaisePropertyChanged(property);
				else
					RaisePropertyChanging(property);
			}
		}

		/// <summary>
		/// Holds one scouted player's troops split into four combat-class lists, plus banner,
		/// metadata and total; UpdateData always starts from ClearData, so each update replaces the
		/// previous one.
		/// </summary>
		public class CommonScoutPlayerInfo : NotificationObject
		{
			protected PlayerMetadata playerMetadata;
			protected BannerDesc bannerDescription;
			protected NotifyList<TroopEntry> infantryList = new NotifyList<TroopEntry>();
			protected NotifyList<TroopEntry> archerList = new NotifyList<TroopEntry>();
			protected NotifyList<TroopEntry> calvaryList = new NotifyList<TroopEntry>();
			protected NotifyList<TroopEntry> siegeList = new NotifyList<TroopEntry>();
			protected long totalTroops;
			protected NotifyList<ItemAmountAndPercent> activeBuffs = new NotifyList<ItemAmountAndPercent>();
			protected Guid playerId;

			public CommonScoutPlayerInfo()
			{
			}

			public PlayerMetadata PlayerMetadata
			{
				get { return playerMetadata; }
				set { SetProperty(ref playerMetadata, value); }
			}

			public BannerDesc BannerDescription
			{
				get { return bannerDescription; }
				set { SetProperty(ref bannerDescription, value); }
			}

			public NotifyList<TroopEntry> InfantryList
			{
				get { return infantryList; }
			}

			public NotifyList<TroopEntry> ArcherList
			{
				get { return archerList; }
			}

			public NotifyList<TroopEntry> CalvaryList
			{
				get { return calvaryList; }
			}

			public NotifyList<TroopEntry> SiegeList
			{
				get { return siegeList; }
			}

			public long TotalTroops
			{
				get { return totalTroops; }
				set { SetProperty(ref totalTroops, value); }
			}

			public NotifyList<ItemAmountAndPercent> ActiveBuffs
			{
				get { return activeBuffs; }
			}
			
			public Guid PlayerId
			{
				get { return this.playerId; }
				set { this.SetProperty(ref this.playerId, value); }
			}

			/// <summary>
			/// Resets the banner to the default player banner from BannerHouseTable; PlayerMetadata
			/// and PlayerId keep their previous values.
			/// </summary>
			public void ClearData()
			{
				InfantryList.Clear();
				ArcherList.Clear();
				CalvaryList.Clear();
				SiegeList.Clear();
				TotalTroops = 0;
				BannerDescription = StaticDataProvider.Get<BannerHouseTable>().GetDefaultPlayerBanner();

				RaisePropertiesChanged();
			}

			/// <summary>
			/// A null playerMetadata is replaced by a new PlayerMetadata. The banner is replaced
			/// only when the player's banner string is non-empty; otherwise the default set by
			/// ClearData stays. The same variance is given to every troop entry.
			/// </summary>
			public void UpdateData(PlayerMetadata playerMetadata, Dictionary<long, long> data, long total, Guid targetId, float variance=0)
			{
				ClearData();

				if (playerMetadata != null)
					PlayerMetadata = playerMetadata;
				else
					PlayerMetadata = new PlayerMetadata();

				PlayerId = targetId;
				TotalTroops = total;

				if (!string.IsNullOrEmpty(PlayerMetadata.Player.banner))
					BannerDescription = new BannerDesc(PlayerMetadata.Player.banner);

				if (data != null)
				{
					TroopLookupService ts = Turbine.ServiceProvider.Current.GetService<TroopLookupService>();

					// Fill out the defenders. They should have the same structure as the resources.
					foreach (KeyValuePair<long, long> pair in data)
					{
						DataID dataId = DataIDService.Current.GetDataIDByID(pair.Key);
						TroopEntry entry = new TroopEntry(ts.GetCombatUnitForID(dataId), (int)pair.Value, variance);
						// An entry whose combat class matches none of the four cases is added to
						// no list, but TotalTroops is still the passed total, so it can exceed the
						// listed entries.
						switch (entry.TroopStaticData.CombatClass)
						{
							case CombatClass.Infantry:
								InfantryList.Add(entry);
								break;
							case CombatClass.Archer:
								ArcherList.Add(entry);
								break;
							case CombatClass.Calvary:
								CalvaryList.Add(entry);
								break;
							case CombatClass.Siege:
								SiegeList.Add(entry);
								break;
						}
					}
				}

				RaisePropertiesChanged();
			}

			private void RaisePropertiesChanged()
			{
				RaisePropertyChanged("InfantryList");
				RaisePropertyChanged("ArcherList");
				RaisePropertyChanged("CalvaryList");
				RaisePropertyChanged("SiegeList");
				RaisePropertyChanged("ActiveBuffs");
				RaisePropertyChanged("TrapsList");				
			}
		}

		/// <summary>
		/// Pairs an item with an amount and a variance fraction; the values are set only through
		/// the constructor.
		/// </summary>
		public class ItemAmountAndPercent : NotificationObject
		{
			protected Item item;
			protected long value;
			protected float percent;

			public ItemAmountAndPercent()
			{
			}
			
			public ItemAmountAndPercent(Item i, long v, float p)
			{
				item = i;
				value = v;
				percent = p;
			}

			public Item Item
			{
				get { return item; }
			}

			public string ValueString
			{
				get
				{
					// For example, a percent of 0.15 gives the abbreviated amount followed by " ±
					// 15%"; the int cast truncates, so 0.129 shows 12%, and a percent of 0 shows
					// only the amount.
					string valueString = ConverterUtils.ConvertLongToAbbreviatedString(value);
					if (percent == 0)
						return valueString;
					return valueString + (" ± " + (int)(percent * 100) + "%");
				}
			}
		}
	}
}
