/*
 * Keeps the client's view of the player's research. It holds one ResearchModelEntry per tech from
 * the static TechTable, grouped by tech category and indexed both by tech DataID and by inventory
 * item id. The constructor builds every entry once from the research bag in the InventoryCache. It
 * then subscribes to inventory updates, so later research-bag contents refresh those same entries
 * in place instead of creating new ones. Each build or refresh clears ResearchInProgress, refills
 * it with entries whose timer has not passed (kept sorted by finish time), and sets IsResearching
 * from that list. Setting FocusResearchCategory swaps ResearchList to that category's entries.
 */
using GameShared;
using ResearchServiceClient;
using System;
using System.Collections.Generic;
using Turbine;
using Turbine.Collections;
using Turbine.ComponentModel;
using Turbine.Logging;
using Turbine.Resources.Json;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Tasks;

namespace GameClient
{
	[Service]
	public class ResearchModel : NotificationObject
	{
		/// <summary>
		/// Checked in this order by GetIncompleteMarchResearch, which returns the first one that is
		/// not at max level.
		/// </summary>
		private static readonly DataID[] AdditionalMarchesResearchItems = new DataID[3] { ReservedDataID.ResearchItemMarchSize1, ReservedDataID.ResearchItemMarchSize2, ReservedDataID.ResearchItemMarchSize3 };

		/// <summary>
		/// Maps each category DataID to its entries in TechTable order; it is filled only in
		/// InitializeResearch, whose guard requires it to start empty.
		/// </summary>
		protected Dictionary<DataID, NotifyList<ResearchModelEntry>> techCategoryToEntries = new Dictionary<DataID, NotifyList<ResearchModelEntry>>();

		/// <summary>
		/// Holds an entry for every tech, including techs the player has no inventory item for.
		/// </summary>
		protected Dictionary<DataID, ResearchModelEntry> techToEntry = new Dictionary<DataID, ResearchModelEntry>();

		/// <summary>
		/// Only entries backed by an inventory item get a key here, so techs never started are
		/// absent.
		/// </summary>
		protected Dictionary<long, ResearchModelEntry> iidToEntry = new Dictionary<long, ResearchModelEntry>();

		/// <summary>
		/// Entries with an unfinished timer, in ascending finish_time order, so index 0 finishes
		/// soonest.
		/// </summary>
		private NotifyList<ResearchModelEntry> researchInProgress = new NotifyList<ResearchModelEntry>();

		private NotifyList<ResearchModelEntry> researchList = new NotifyList<ResearchModelEntry>();

		private TechTable techTable;

		private ITaskScheduler scheduler;

		private TechCategory focusResearchCategory;

		private bool isResearching;

		private ICommand finishResearchNow;

		/// <summary>
		/// Yields null instead of throwing when no service provider exists yet.
		/// </summary>
		public static ResearchModel Current => ServiceProvider.Current == null ? null : ServiceProvider.Current.GetRequiredService<ResearchModel>();

		private ILogger Log
		{
			get;
			set;
		}

		public TechCategory FocusResearchCategory
		{
			get
			{
				return focusResearchCategory;
			}
			set
			{
				// Only an actual change of category rebuilds ResearchList.
				if (SetProperty(ref focusResearchCategory, value, "FocusResearchCategory"))
				{
					UpdateTree();
				}
			}
		}

		public NotifyList<ResearchModelEntry> ResearchInProgress
		{
			get
			{
				return researchInProgress;
			}
			set
			{
				SetProperty(ref researchInProgress, value, "ResearchInProgress");
			}
		}

		/// <summary>
		/// Searches only ResearchInProgress, so an entry with no running research is not found
		/// here; TryGetResearchEntry(long) covers every item-backed entry.
		/// </summary>
		public ResearchModelEntry GetResearchModelEntryFromIID(long iid)
		{
			foreach (ResearchModelEntry entry in ResearchInProgress)
			{
				if (entry.ID == iid)
				{
					return entry;
				}
			}
			return null;
		}

		public ResearchModelEntry FirstResearchInProgress
		{
			get
			{
				if (ResearchInProgress.Count > 0)
				{
					return ResearchInProgress[0];
				}
				return null;
			}
		}

		public bool IsResearching
		{
			get
			{
				return isResearching;
			}
			set
			{
				SetProperty(ref isResearching, value, "IsResearching");
			}
		}

		public NotifyList<ResearchModelEntry> ResearchList
		{
			get
			{
				return researchList;
			}
			set
			{
				SetProperty(ref researchList, value, "ResearchList");
			}
		}

		public ICommand FinishResearchNow
		{
			get
			{
				if (finishResearchNow == null)
				{
					// The lambda reads FirstResearchInProgress when the command runs, not when it
					// is created, and acts through that entry's MaestersTower building entry.
					finishResearchNow = new PromiseCommand((object arg) => FirstResearchInProgress.MaestersTower.ResearchingModel.FinishResearchNow(FirstResearchInProgress, false));
				}
				return finishResearchNow;
			}
		}

		public ResearchModel(ILogManager logManager, IUnityTaskScheduler taskScheduler, ResearchService service, InventoryCache inventoryCache)
		{
			Log = logManager.GetLogger<ResearchModel>();
			scheduler = taskScheduler;
			techTable = StaticDataProvider.Get<TechTable>();
			// Entries are built before the handler is attached, so the first InventoryUpdated
			// event finds the dictionaries filled.
			InitializeResearch(inventoryCache);
			inventoryCache.InventoryUpdated += HandleInventoryUpdate;
		}

		public bool TryGetResearch(DataID categoryId, out NotifyList<ResearchModelEntry> entries)
		{
			return techCategoryToEntries.TryGetValue(categoryId, out entries);
		}

		public bool TryGetResearchEntry(Tech tech, out ResearchModelEntry entry)
		{
			return techToEntry.TryGetValue(tech.DID, out entry);
		}

		public bool TryGetResearchEntry(DataID dataID, out ResearchModelEntry entry)
		{
			return techToEntry.TryGetValue(dataID, out entry);
		}

		public bool TryGetResearchEntry(long iid, out ResearchModelEntry entry)
		{
			return iidToEntry.TryGetValue(iid, out entry);
		}

		public ResearchModelEntry GetIncompleteMarchResearch()
		{
			DataID[] additionalMarchesResearchItems = AdditionalMarchesResearchItems;
			foreach (DataID dataID in additionalMarchesResearchItems)
			{
				ResearchModelEntry entry = null;
				// A tech with no entry also returns null at this point, so callers get null both
				// in that case and when all three are maxed.
				Current.TryGetResearchEntry(dataID, out entry);
				if (entry == null || !entry.AtMaxLevel)
				{
					return entry;
				}
			}
			return null;
		}

		private Dictionary<DataID, InventoryItem> CreateItemDictionary(IEnumerable<InventoryItem> items)
		{
			Dictionary<DataID, InventoryItem> itemsByDataID = new Dictionary<DataID, InventoryItem>();
			foreach (InventoryItem item in items)
			{
				// Items whose definition id does not map are logged and dropped; a later item with
				// the same DataID overwrites an earlier one.
				DataID dataID = DataIDService.Current.GetDataIDByID(item.item_def);
				if (dataID == DataID.Invalid)
				{
					Log.Error($"CreateItemDictionary got an invalid DataId when trying to look up {item.item_def}");
				}
				else
				{
					itemsByDataID[dataID] = item;
				}
			}
			return itemsByDataID;
		}

		private void InitializeResearch(InventoryCache inventoryCache)
		{
			// A second run would hit duplicate keys in the Add calls below.
			Guard.State.IsTrue(techCategoryToEntries.Count == 0, "InitializeResearch called on already-constructed ResearchModel");
			Dictionary<DataID, InventoryItem> itemsByDataID = CreateItemDictionary(inventoryCache.GetItems(ReservedDataID.ResearchBag));
			TechCategoryTable techCategoryTable = StaticDataProvider.Get<TechCategoryTable>();
			ResearchInProgress.Clear();
			foreach (TechCategory category in techCategoryTable.Values)
			{
				NotifyList<ResearchModelEntry> notifyList = new NotifyList<ResearchModelEntry>();
				IList<Tech> techs = new List<Tech>();
				// A category with no techs gets no list, so TryGetResearch returns false for it.
				if (!techTable.TryGetTech(category.DID, out techs))
				{
					continue;
				}
				for (int i = 0; i < techs.Count; i++)
				{
					Tech tech = techs[i];
					ResearchModelEntry entry = new ResearchModelEntry();
					entry.InitializeFromTech(tech);
					InventoryItem itemData = new InventoryItem();
					// When no item exists, TryGetValue leaves itemData null, and
					// UpdateFromInventoryItem(null) resets the entry to level 0 with no research
					// running.
					itemsByDataID.TryGetValue(tech.DID, out itemData);
					entry.UpdateFromInventoryItem(itemData);
					notifyList.Add(entry);
					techToEntry.Add(tech.DID, entry);
					if (itemData != null)
					{
						iidToEntry.Add(itemData.id, entry);
					}
					// Research whose finish_time has already passed stays on the entry but is kept
					// out of the in-progress list.
					if (entry.ResearchInProgress != null && entry.ResearchInProgress.finish_time >= DateTimeService.Current.UtcNow)
					{
						AddNewResearchInProgress(entry);
					}
				}
				techCategoryToEntries.Add(category.DID, notifyList);
			}
			// FirstResearchInProgress is computed, so its change has to be raised by hand after
			// the list is refilled.
			RaisePropertyChanged("FirstResearchInProgress");
			IsResearching = (ResearchInProgress.Count > 0);
		}

		private void HandleInventoryUpdate(object sender, InventoryUpdatedEventArgs args)
		{
			// Other bags are ignored; ResearcherModel listens to the same event for its own bags.
			if (args.BagType == ReservedDataID.ResearchBag)
			{
				UpdateResearch(args.BagContents);
			}
		}

		/// <summary>
		/// ResearchModelEntry.Update calls this when a timer runs out. The server response is
		/// applied to the InventoryCache on the task scheduler as a local simulation update.
		/// </summary>
		public IPromise GetResearchDeferred()
		{
			ResearchService researchService = ServiceProvider.Current.GetRequiredService<ResearchService>();
			return researchService.GetDeferred().Then(scheduler, delegate (InventoryResponse response)
			{
				InventoryCache inventoryCache = ServiceProvider.Current.GetRequiredService<InventoryCache>();
				inventoryCache.UpdateInventory(response, InventoryUpdateType.LocalSimulation);
			});
		}

		private void UpdateResearch(IList<InventoryItem> inventoryItems)
		{
			Dictionary<DataID, InventoryItem> itemsByDataID = CreateItemDictionary(inventoryItems);
			ResearchInProgress.Clear();
			foreach (NotifyList<ResearchModelEntry> entries in techCategoryToEntries.Values)
			{
				for (int i = 0; i < entries.Count; i++)
				{
					ResearchModelEntry researchModelEntry = entries[i];
					InventoryItem inventoryItem;
					// Entries with no matching item in this update keep their previous state, but
					// every entry is rechecked for an unfinished timer.
					if (itemsByDataID.TryGetValue(researchModelEntry.DataID, out inventoryItem))
					{
						researchModelEntry.UpdateFromInventoryItem(inventoryItem);
						// Indexer assignment rather than Add, so repeated updates of the same item
						// overwrite instead of throwing.
						techToEntry[researchModelEntry.DataID] = researchModelEntry;
						iidToEntry[researchModelEntry.ID] = researchModelEntry;
					}
					if (researchModelEntry.ResearchInProgress != null && researchModelEntry.ResearchInProgress.finish_time >= DateTimeService.Current.UtcNow)
					{
						AddNewResearchInProgress(researchModelEntry);
					}
				}
			}
			RaisePropertyChanged("FirstResearchInProgress");
			IsResearching = (ResearchInProgress.Count > 0);
		}

		/// <summary>
		/// Inserts before the first entry finishing strictly later, so equal times keep arrival
		/// order. Example: with finish times 100 and 300, a new 200 lands at index 1, and a new 300
		/// goes after the existing 300.
		/// </summary>
		private void AddNewResearchInProgress(ResearchModelEntry entry)
		{
			bool inserted = false;
			for (int i = 0; i < ResearchInProgress.Count; i++)
			{
				if (entry.ResearchInProgress.finish_time < ResearchInProgress[i].ResearchInProgress.finish_time)
				{
					inserted = true;
					ResearchInProgress.Insert(i, entry);
					break;
				}
			}
			if (!inserted)
			{
				ResearchInProgress.Add(entry);
			}
		}

		private void UpdateTree()
		{
			NotifyList<ResearchModelEntry> entries;
			// If the category has no list, TryGetValue outputs null and ResearchList becomes null;
			// FocusResearchCategory must be non-null here.
			TryGetResearch(FocusResearchCategory.DID, out entries);
			ResearchList = entries;
		}
	}
}
