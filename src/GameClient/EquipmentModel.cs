/*
 * Keeps a client list of equipment entries, keyed by server item id, in step with the inventory
 * cache's equipment bag and paper doll, and tracks one focused entry for selection. Initialize
 * loads the equipment bag, subscribes to inventory updates, then pads the list with null slots.
 * Later updates from either bag create or refresh entries, and deleted items leave both the
 * dictionary and the list. The focus methods flag one entry at a time as the current selection and
 * work out whether it can be upgraded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Turbine;
using Turbine.Collections;
using Turbine.ComponentModel;
using Turbine.Logging;
using GameShared;
using GameClient;

namespace GameClient
{
	[JsonObject(MemberSerialization.OptIn)]
	[Service]
	class EquipmentModel : NotificationObject, IInitializeService
	{
		/// <summary>
		/// Initialize pads the list with nulls until it holds this many items; if the bag already
		/// yields 50 or more entries, no padding is added.
		/// </summary>
		private const int itemMaxQueueSize = 50;

		/// <summary>
		/// Keyed by server item id, not by definition, so two items of the same definition get
		/// separate entries.
		/// </summary>
		[JsonProperty]
		private Dictionary<long, EquipmentModelEntry> m_equipmentEntries = new Dictionary<long, EquipmentModelEntry>();

		/// <summary>
		/// Holds the same entries as the dictionary plus null padding slots, so readers must skip
		/// nulls, as GetEntriesForLevel does.
		/// </summary>
		private NotifyList<EquipmentModelEntry> equipmentList = new NotifyList<EquipmentModelEntry>();
		private DataIDService m_didService;
		private InventoryCache inventoryCache;
		/// <summary>
		/// Read once per instance from the game constant table; SetFocus compares entry levels
		/// against it.
		/// </summary>
		private int itemMaxLevel = (int)StaticDataProvider.Get<GameConstantTable>().Get(ReservedDataID.GameConstantQualityCount).Value; // the blingyness tiered quality level for our items. ie: 5 stars, 5 diamonds, etc...

		/// <summary>
		/// Constructs a new instance of a EquipmentModel.
		/// </summary>
		public EquipmentModel(InventoryCache inventoryCache, DataIDService didService, ILogManager logManager)
		{
			this.inventoryCache = inventoryCache;
			Log = logManager.GetLogger<EquipmentModel>();
			m_didService = didService;
		}

		public NotifyList<EquipmentModelEntry> EquipmentList
		{
			get
			{
				return this.equipmentList;
			}
			set
			{
				SetProperty(ref equipmentList, value);
			}
		}

		private ILogger Log { get; set; }

		public static EquipmentModel Current
		{
			get { return ServiceProvider.Current.GetRequiredService<EquipmentModel>(); }
		}

		public void Initialize()
		{
			// Loading before padding puts real entries first; for example, 12 items from the bag
			// leave 38 null slots to reach 50.
			UpdateEquipmentFromCache(inventoryCache.GetItems((long)ReservedDataID.EquipmentBag));

			inventoryCache.InventoryUpdated += HandleInventoryUpdate;

			while (EquipmentList.Count < itemMaxQueueSize)
			{
				// Pad the list with empty slots
				EquipmentList.Add(null);
			}
		}

		/// <summary>
		/// Updates equipment entries
		/// </summary>
		public void RefreshEquipment()
		{
			UpdateEquipmentFromCache(inventoryCache.GetItems((long)ReservedDataID.EquipmentBag));
		}


		/// <summary>
		/// Gets the EquipmentModelEntry for the given instance of this gameobject in the server
		/// </summary>
		public EquipmentModelEntry GetOrCreateEquipmentEntry(InventoryItem item, bool equipped)
		{
			EquipmentModelEntry entry = null;
			// An existing entry keeps the data id and level it was created with; only quantity and
			// equipped state are refreshed on later calls.
			if (!m_equipmentEntries.TryGetValue(item.id, out entry))
			{
				DataID gameObjectDID = m_didService.GetDataIDByID(item.item_def);
				entry = new EquipmentModelEntry(gameObjectDID, item.level, item.id);
				m_equipmentEntries.Add(item.id, entry);
				EquipmentList.Add(entry);
			}
			entry.Quantity = item.quantity;
			entry.Equipped = equipped;
			return entry;
		}

		private void HandleInventoryUpdate(object sender, InventoryUpdatedEventArgs args)
		{
			// The same item id reaching either bag reuses its entry, so its Equipped flag follows
			// whichever bag reported it last.
			if (args.BagType == ReservedDataID.EquipmentBag || args.BagType == ReservedDataID.PaperDoll)
			{
				UpdateEquipmentFromCache(args.BagContents, args.BagType == ReservedDataID.PaperDoll);
			}
		}

		private void UpdateEquipmentFromCache(IList<InventoryItem> inventoryItems, bool equipped = false)
		{
			for (int i = 0; i < inventoryItems.Count; ++i)
			{
				InventoryItem item = inventoryItems[i];
				// Check for removal events
				if (item.is_deleted)
				{
					EquipmentModelEntry entry;
					// A deleted item the model never saw is ignored.
					if (m_equipmentEntries.TryGetValue(item.id, out entry))
					{
						// Remove the equipment entry
						EquipmentList.Remove(entry);
						m_equipmentEntries.Remove(item.id);
					}
				}
				else
				{
					// Else just update the model
					GetOrCreateEquipmentEntry(item, equipped);
				}
			}

		}

		/// <summary>
		/// Returns the equipment entries that require the given castle level
		/// </summary>
		public List<EquipmentModelEntry> GetEntriesForLevel(int level)
		{
			if (EquipmentList == null) return null;

			List<EquipmentModelEntry> entries = new List<EquipmentModelEntry>();

			for (int i = 0; i < EquipmentList.Count; i++)
			{
				if (EquipmentList[i] != null)
				{
					// Exact match only, so entries needing a lower castle level are not included.
					if (level == EquipmentList[i].EquipmentStaticData.RequiredCastleLevel)
					{
						entries.Add(EquipmentList[i]);
					}
				}
			}

			return entries;
		}

		public List<EquipmentModelEntry> GetEquipmentForSlot(DataID slotDID)
		{
			// Reads the dictionary rather than the list, so padding nulls never appear; equipped
			// entries are left out.
			return m_equipmentEntries.Values
				.Cast<EquipmentModelEntry>()
				.Where(entry => entry.EquipmentStaticData.EquipmentSlot == slotDID)
				.Where(entry => !entry.Equipped)
				.ToList<EquipmentModelEntry>();
		}

		/// <summary>
		/// Overrides the ToString method to print out our JSON
		/// </summary>
		public override string ToString()
		{
			return JsonConvert.SerializeObject(this, Formatting.Indented);
		}

		#region Focus and salvage

		EquipmentModelEntry focusItemEntry;
		public EquipmentModelEntry FocusItemEntry
		{
			get
			{
				return focusItemEntry;
			}
			set
			{
				SetProperty(ref focusItemEntry, value);
			}
		}

		public void SetFocus(EquipmentModelEntry entry)
		{
			// Selecting the entry that already has focus clears the focus instead.
			if (entry.IsCurrentSelection)
			{
				// They clicked the selected thing, clear it
				ClearFocus();
			}
			else
			{
				// Deselect the old item if it exists
				if (FocusItemEntry != null)
					FocusItemEntry.IsCurrentSelection = false;

				// Select the new item and cache it
				entry.IsCurrentSelection = true;
				// For example, with a maximum of 5, an unequipped entry at level 4 can upgrade,
				// while one at level 5 or one that is equipped cannot.
				entry.CanUpgrade = entry.Level < itemMaxLevel && !entry.Equipped;
				FocusItemEntry = entry;
			}
		}

		public void ClearFocus()
		{
			if (FocusItemEntry != null)
			{
				FocusItemEntry.IsCurrentSelection = false;
				FocusItemEntry = null;
			}
		}

		ICommand salvageConfirmedCommand;
		
		public ICommand SalvageConfirmedCommand
		{
			get
			{
				// Built on first access and reused afterwards.
				if (salvageConfirmedCommand == null)
				{
					salvageConfirmedCommand = new RelayCommand(arg =>
					{
						Salvage();
					});
				}
				return salvageConfirmedCommand;
			}
		}

		private void Salvage()
		{
			Log.Warn("Attempted to salvage {0} but it doesn't exist yet", FocusItemEntry.LocalizedName);
		}
		#endregion
	}
}
