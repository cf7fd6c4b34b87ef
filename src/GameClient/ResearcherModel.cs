/*
 * Tracks the player's researchers as three slots. Slot 0 is filled from the MaestersTower building
 * item, and the other slots from researcher-bag items, with shared empty entries in place until an
 * item arrives. The model builds the slots from the InventoryCache at construction, then applies
 * later updates from the researcher bag and the fixed-building bag, reusing entries by item id.
 * After each change it recounts active researchers, finds the one expiring soonest, and marks the
 * first slot not free or unlocked as the next one offered for purchase. The purchase and renew
 * dialogs map a slot index to its item DataID through slotToItem.
 */
using GameShared;
using Turbine;
using Turbine.Collections;
using Turbine.ComponentModel;
using Turbine.Logging;
using Turbine.Resources.Json;
using Turbine.Threading.Deferrable;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace GameClient
{
	[Service]
	public class ResearcherModel : NotificationObject
	{
		public const int DEFAULT_NUM_RESEARCHERS = 1;

		/// <summary>
		/// Placeholders for unfilled slots; being static, they are shared by every instance.
		/// </summary>
		private static ResearcherModelEntry EmptySlot1 = new ResearcherModelEntry();

		private static ResearcherModelEntry EmptySlot2 = new ResearcherModelEntry();

		private static ResearcherModelEntry EmptySlot3 = new ResearcherModelEntry();

		protected Dictionary<long, ResearcherModelEntry> iidToResearcher = new Dictionary<long, ResearcherModelEntry>();

		/// <summary>
		/// Index equals an item's slot number; replacing a slot moves the IsUnlocked handler from
		/// the old entry to the new one.
		/// </summary>
		private NotifyList<ResearcherModelEntry> slotToResearcher = new NotifyList<ResearcherModelEntry>
		{
			EmptySlot1,
			EmptySlot2,
			EmptySlot3
		};

		/// <summary>
		/// Callback that NumResearchers hands to SetProperty.
		/// </summary>
		public System.Action<int, int> OnNumResearchersChange;

		protected int numResearchers = 1;

		protected ResearcherModelEntry nextExpiringResearcher;

		private bool showResearchRequirement;

		/// <summary>
		/// Purchase item per slot index; slot 0 maps to DataID.Invalid because its researcher comes
		/// from the tower building.
		/// </summary>
		public List<DataID> slotToItem = new List<DataID>
		{
			DataID.Invalid,
			ReservedDataID.Researcher2Item,
			ReservedDataID.Researcher3Item
		};

		private ILogger Log
		{
			get;
			set;
		}

		public static ResearcherModel Current => ServiceProvider.Current.GetRequiredService<ResearcherModel>();

		public NotifyList<ResearcherModelEntry> SlotToResearcher
		{
			get
			{
				return slotToResearcher;
			}
			set
			{
				SetProperty(ref slotToResearcher, value, "SlotToResearcher");
			}
		}

		public ResearcherModelEntry NextAvailableToPurchase
		{
			get;
			private set;
		}

		public ResearcherModel(ILogManager logManager, InventoryCache inventoryCache)
		{
			Log = logManager.GetLogger<ResearchModel>();
			InitializeResearchers(inventoryCache);
			inventoryCache.InventoryUpdated += HandleInventoryUpdate;
		}

		protected void HandleInventoryUpdate(object sender, InventoryUpdatedEventArgs args)
		{
			// Building-bag updates matter because slot 0 is backed by the tower item;
			// UpdateResearchers filters out other buildings.
			if (args.BagType == ReservedDataID.ResearcherBag || args.BagType == ReservedDataID.BuildingBagFixed)
			{
				UpdateResearchers(args.BagContents, args.BagType);
			}
		}

		public bool TryGetResearcherByIID(long iid, out ResearcherModelEntry researcher)
		{
			return iidToResearcher.TryGetValue(iid, out researcher);
		}

		protected void InitializeResearchers(InventoryCache inventoryCache)
		{
			ReadOnlyCollection<InventoryItem> researcherItems = inventoryCache.GetItems(ReservedDataID.ResearcherBag);
			ReadOnlyCollection<InventoryItem> buildingItems = inventoryCache.GetItems(ReservedDataID.BuildingBagFixed);
			ResearcherModelEntry researcherModelEntry;
			foreach (InventoryItem buildingItem in buildingItems)
			{
				// Only the tower item fills slot 0; if several match, the last one stays in the
				// slot and every id goes into iidToResearcher.
				if (buildingItem.item_def != ReservedDataID.MaestersTower.ID)
				{
					continue;
				}
				researcherModelEntry = new ResearcherModelEntry();
				researcherModelEntry.UpdateFromInventoryItem(buildingItem);
				SlotToResearcher[0].OnIsUnlockedChanged -= ResearcherModelEntry_IsUnlockedChanged;
				researcherModelEntry.OnIsUnlockedChanged += ResearcherModelEntry_IsUnlockedChanged;
				SlotToResearcher[0] = researcherModelEntry;
				iidToResearcher.Add(buildingItem.id, researcherModelEntry);
			}
			foreach (InventoryItem researcherItem in researcherItems)
			{
				// A slot that was offered for purchase stops being offered once its researcher has
				// time left. researcherItem.slot must be 0 to 2 or the indexer throws.
				if (object.ReferenceEquals(NextAvailableToPurchase, SlotToResearcher[researcherItem.slot]) && researcherItem.buff_end_time >= DateTimeService.Current.UtcNow)
				{
					NextAvailableToPurchase = null;
				}
				researcherModelEntry = new ResearcherModelEntry();
				researcherModelEntry.UpdateFromInventoryItem(researcherItem);
				SlotToResearcher[researcherItem.slot].OnIsUnlockedChanged -= ResearcherModelEntry_IsUnlockedChanged;
				researcherModelEntry.OnIsUnlockedChanged += ResearcherModelEntry_IsUnlockedChanged;
				SlotToResearcher[researcherItem.slot] = researcherModelEntry;
				iidToResearcher.Add(researcherItem.id, researcherModelEntry);
			}
			// Recounts only after all slots are filled.
			UpdateNumResearchers();
		}

		private void RefreshResearchers()
		{
			// Re-reads only the researcher bag, so the tower slot is not refreshed here.
			ReadOnlyCollection<InventoryItem> items = ServiceProvider.Current.GetRequiredService<InventoryCache>().GetItems(ReservedDataID.ResearcherBag);
			UpdateResearchers(items, ReservedDataID.ResearcherBag);
		}

		private void UpdateAvailablePurchases()
		{
			// Leaves NextAvailableToPurchase unchanged when every slot is free or unlocked; only
			// the buff-time checks in the two slot-filling methods set it to null.
			foreach (ResearcherModelEntry item in SlotToResearcher)
			{
				if (!item.IsFreeOrUnlocked)
				{
					NextAvailableToPurchase = item;
					break;
				}
			}
		}

		protected void ResearcherModelEntry_IsUnlockedChanged(bool oldValue, bool newValue)
		{
			UpdateNumResearchers();
		}

		protected void UpdateResearchers(IList<InventoryItem> inventoryItems, DataID bagType)
		{
			for (int i = 0; i < inventoryItems.Count; i++)
			{
				InventoryItem inventoryItem = inventoryItems[i];
				// Fixed-building items other than the tower are skipped.
				if (bagType == ReservedDataID.BuildingBagFixed && inventoryItem.item_def != ReservedDataID.MaestersTower.ID)
				{
					continue;
				}
				if (object.ReferenceEquals(NextAvailableToPurchase, SlotToResearcher[inventoryItem.slot]) && inventoryItem.buff_end_time >= DateTimeService.Current.UtcNow)
				{
					NextAvailableToPurchase = null;
				}
				ResearcherModelEntry researcherModelEntry;
				// Existing entries are updated in place, so references held elsewhere stay
				// current.
				if (iidToResearcher.ContainsKey(inventoryItem.id))
				{
					iidToResearcher[inventoryItem.id].UpdateFromInventoryItem(inventoryItem);
					researcherModelEntry = iidToResearcher[inventoryItem.id];
				}
				else
				{
					researcherModelEntry = new ResearcherModelEntry();
					researcherModelEntry.UpdateFromInventoryItem(inventoryItem);
					iidToResearcher.Add(inventoryItem.id, researcherModelEntry);
				}
				// Tower items always go to slot 0, whatever their slot field says.
				if (inventoryItem.item_def == ReservedDataID.MaestersTower.ID)
				{
					SlotToResearcher[0].OnIsUnlockedChanged -= ResearcherModelEntry_IsUnlockedChanged;
					SlotToResearcher[0] = researcherModelEntry;
				}
				else
				{
					SlotToResearcher[inventoryItem.slot].OnIsUnlockedChanged -= ResearcherModelEntry_IsUnlockedChanged;
					SlotToResearcher[inventoryItem.slot] = researcherModelEntry;
				}
				// When the same entry already occupied the slot, the removal above and this add
				// leave exactly one subscription.
				researcherModelEntry.OnIsUnlockedChanged += ResearcherModelEntry_IsUnlockedChanged;
			}
			UpdateNumResearchers();
			UpdateAvailablePurchases();
		}

		public ResearcherModelEntry NextExpiringResearcher
		{
			get
			{
				return nextExpiringResearcher;
			}
			private set
			{
				SetProperty(ref nextExpiringResearcher, value, "NextExpiringResearcher");
			}
		}

		/// <summary>
		/// Returns true if some researcher can take a task of sec seconds. An idle tower researcher
		/// always qualifies; any other idle one needs more than sec seconds before its EndTime.
		/// Example: sec 3600 and an idle researcher with two hours left gives true.
		/// </summary>
		public bool GotTime(int sec)
		{
			RefreshResearchers();
			foreach (ResearcherModelEntry researcher in SlotToResearcher)
			{
				if (researcher.DataID == ReservedDataID.MaestersTower && !researcher.IsResearching)
				{
					return true;
				}
				if (!researcher.IsResearching && (double)sec < researcher.EndTime.Subtract(DateTimeService.Current.UtcNow).TotalSeconds)
				{
					return true;
				}
			}
			return false;
		}

		public void UpdateNumResearchers()
		{
			ResearcherModelEntry researcherModelEntry = null;
			int researcherCount = 0;
			foreach (ResearcherModelEntry researcher in iidToResearcher.Values)
			{
				// Tracks the earliest future EndTime as the next to expire.
				if (researcher.EndTime > DateTimeService.Current.UtcNow)
				{
					researcherCount++;
					if (researcherModelEntry == null)
					{
						researcherModelEntry = researcher;
						continue;
					}
					if (researcher.EndTime < researcherModelEntry.EndTime)
					{
						researcherModelEntry = researcher;
					}
				}
				// Reached for every entry except the first active one, which the continue above
				// skips.
				if (researcher.DataID == ReservedDataID.MaestersTower)
				{
					researcherCount++;
				}
			}
			NumResearchers = researcherCount;
			NextExpiringResearcher = researcherModelEntry;
			// Set once the in-progress research count reaches the slot count, which is three here.
			ShowResearchRequirement = (ResearchModel.Current.ResearchInProgress.Count >= SlotToResearcher.Count);
			UpdateAvailablePurchases();
		}

		public bool ShowResearchRequirement
		{
			get
			{
				return showResearchRequirement;
			}
			set
			{
				SetProperty(ref showResearchRequirement, value, "ShowResearchRequirement");
			}
		}

		public int NumResearchers
		{
			get
			{
				return numResearchers;
			}
			private set
			{
				SetProperty(ref numResearchers, value, "NumResearchers", OnNumResearchersChange);
			}
		}

		public IPromise<bool> PurchaseResearcherDialogDeferred()
		{
			UpdateAvailablePurchases();
			int slotIndex = slotToResearcher.IndexOf(NextAvailableToPurchase);
			// A result of -1 means no slot is currently offered for purchase.
			if (slotIndex == -1)
			{
				Log.Error("Attempted to show purchase researcher dialog when user cannot purchase any more researchers");
				return Promise<bool>.FromValue(false);
			}
			DataID dataID = slotToItem[slotIndex];
			ItemTable itemTable = StaticDataProvider.Get<ItemTable>();
			Item item = itemTable.Get(dataID);
			return DialogUtils.ItemUseOrPurchaseDialogDeferred(item, "RESEARCHER_UPSELL_HEADER", "RESEARCHER_UPSELL_BUY_DIALOG", "RESEARCHER_UPSELL_USE_DIALOG");
		}

		public IPromise<bool> RenewResearcherTimeDialogDeferred()
		{
			// Requires NextExpiringResearcher, which UpdateNumResearchers sets only when some
			// researcher's EndTime is still in the future.
			DataID dataID = slotToItem[NextExpiringResearcher.Slot];
			ItemTable itemTable = StaticDataProvider.Get<ItemTable>();
			Item item = itemTable.Get(dataID);
			return DialogUtils.ItemUseOrPurchaseDialogDeferred(item, "RESEARCHER_UPSELL_HEADER", "RESEARCHER_UPSELL_RENEW_BUY_DIALOG", "RESEARCHER_UPSELL_RENEW_USE_DIALOG");
		}
	}
}
