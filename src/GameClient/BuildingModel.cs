/*
 * Keeps the client-side record of the player's buildings, loaded from two inventory bags: fixed
 * buildings, one per type and keyed by DataID, and slotted buildings keyed by slot number.
 * Initialize must run once after CurrencyModel is injected. It subscribes to inventory updates and
 * to four resource currency entries, then loads both bags. Later updates for either bag refresh
 * entries in place, reset entries a full refresh no longer lists, re-check every entry's upgrade
 * requirements and raise BuildingModelUpdated. The castle entry's level is mirrored in
 * CurrentCastleLevel, which is also stamped onto outgoing analytics events.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Assets.Scripts.Services;
using Assets.Scripts.Services.City;
using BuildingServiceClient;
using GameShared;
using GameShared.Map;
using Newtonsoft.Json;
using Turbine;
using Turbine.Collections;
using Turbine.ComponentModel;
using Turbine.DependencyInjection;
using Turbine.Logging;
using Turbine.Threading.Deferrable;
using UnityEngine;
using ILogger = Turbine.Logging.ILogger;

namespace GameClient
{
    /// <summary>
    /// The Building Model keeps track of the multiple buildings
    /// in the game. It keeps a list of Building Model Entries, 
    /// which contain information such as building type, level,
    /// whether already constructed or being constructed, etc.
    /// </summary>
    [Service, JsonObject(MemberSerialization.OptIn)]
    public class BuildingModel : DisposableNotificationObject, IInitializeService
    {
        /// <summary>
        /// The keys for the slotted building entries are the slots of the buildings
        /// </summary>
        [JsonProperty]
        private Dictionary<long, BuildingModelEntry> slottedBuildingEntries = new Dictionary<long, BuildingModelEntry>();
        /// <summary>
        /// The key for the fixed building is the building's DataID since there's only one of each type
        /// </summary>
        [JsonProperty]
        private Dictionary<DataID, BuildingModelEntry> fixedBuildingEntries = new Dictionary<DataID, BuildingModelEntry>();

        /// <summary>
        /// Source of both building bags. Its InventoryUpdated event drives HandleInventoryUpdate
        /// once Initialize has subscribed.
        /// </summary>
        private InventoryCache inventoryCache;
        /// <summary>
        /// Used only by CancelConstructionDeferred to send the cancel request.
        /// </summary>
        private BuildingService buildingService;
        /// <summary>
        /// Supplies the building that the cancel command acts on, and is cleared by the destroy
        /// command.
        /// </summary>
        private BuildingSelectionService buildingSelectionService;
        /// <summary>
        /// Scheduler passed to the promise continuation in CancelConstructionDeferred, so the
        /// inventory update and analytics call run through it instead of on whatever thread
        /// completes the request.
        /// </summary>
        private Turbine.Threading.Tasks.IUnityTaskScheduler unityTaskScheduler;
        private PanelViewService panelViewService;

        /// <summary>
        /// Created on first access of DestroySelectedBuildingCommand and reused after that, so
        /// bindings always see the same command instance.
        /// </summary>
        private ICommand destroySelectedBuildingCommand;
        private ICommand cancelUpgradeCommand;

        #region ExternalEvents

        //public delegates to handle Model Update
        public event System.Action BuildingModelUpdated;
        /// <summary>
        /// Raised with the owning entry when one of its production models goes from non-null to
        /// null (see OnBuildingProductionModelChanged).
        /// </summary>
        public event Action<BuildingModelEntry> BuildingUpgraded;

        #endregion

        #region Public Static Methods/Members

        public static BuildingModel Current
        {
            // Returns null instead of throwing when no service provider exists yet. Once one does,
            // resolution goes through GetRequiredService.
            get { return ServiceProvider.Current == null ? null : ServiceProvider.Current.GetRequiredService<BuildingModel>(); }
        }

        /// <summary>
        /// Set at the end of InitializeBuildings, after both bags are loaded and requirements are
        /// evaluated. It stays false if Initialize is never called or if loading throws before that
        /// point.
        /// </summary>
        public bool Initialized { get; private set; }

        #endregion

        #region Internal Methods/Members
        
        /// <summary>
        /// Assigned once in the constructor, so every handler below can log without null checks.
        /// </summary>
        private ILogger Log { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public BuildingModel(InventoryCache inventoryCache, BuildingService buildingService, BuildingSelectionService buildingSelectionService, PanelViewService panelViewService, AnalyticsManager analyticsManager, Turbine.Threading.Tasks.IUnityTaskScheduler unityTaskScheduler, ILogManager logManager)
        {
            this.inventoryCache = inventoryCache;
            this.buildingService = buildingService;
            this.buildingSelectionService = buildingSelectionService;
            this.panelViewService = panelViewService;
            this.unityTaskScheduler = unityTaskScheduler;
            // The logger must exist before the analytics handler is attached, because that handler
            // logs its own failures.
            Log = logManager.GetLogger<BuildingModel>();

            //Setup the callback (in order for events be updated)
            analyticsManager.SendingEvent += (s, e) =>
                {
                    // Every outgoing analytics event that implements ICommonEventData gets the
                    // current castle level written into keep_level. Any exception is logged and
                    // swallowed so a failure here never stops the event from being sent.
                    try
                    {
                        var data = e.Event as ICommonEventData;
                        if (data != null)
                            data.keep_level = CurrentCastleLevel;
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex.ToString());
                    }
                };
        }

        /// <summary>
        /// Filled in by the container after construction rather than through the constructor, so it
        /// must be set before Initialize, which dereferences it right away.
        /// </summary>
        [Dependency]
        public CurrencyModel CurrencyModel { get; private set; }

        /// <summary>
        /// Subscribe for updates from inventory cache
        /// </summary>
        public void Initialize()
        {
            // The subscription is made before the initial load, so the handler is already in place
            // when InitializeBuildings reads the bags.
            inventoryCache.InventoryUpdated += HandleInventoryUpdate;

            try
            {
                // These four resource entries are fetched, or created if absent, so that any
                // change to food, wood, iron or stone re-runs the upgrade requirement check.
                // OnDisposed fetches the same four to detach.
                var foodCurrencyEntry = CurrencyModel.GetOrCreateCurrencyEntry((long) ReservedDataID.CurrencyFood);
                var woodCurrencyEntry = CurrencyModel.GetOrCreateCurrencyEntry((long) ReservedDataID.CurrencyWood);
                var ironCurrencyEntry = CurrencyModel.GetOrCreateCurrencyEntry((long) ReservedDataID.CurrencyIron);
                var stoneCurrencyEntry = CurrencyModel.GetOrCreateCurrencyEntry((long) ReservedDataID.CurrencyStone);


                foodCurrencyEntry.PropertyChanged += ResourcePropertyChanged;
                woodCurrencyEntry.PropertyChanged += ResourcePropertyChanged;
                ironCurrencyEntry.PropertyChanged += ResourcePropertyChanged;
                stoneCurrencyEntry.PropertyChanged += ResourcePropertyChanged;
            }
            catch (Exception ex)
            {
                Log.Error("Exception while subscribing for resource property changes\n{0}", ex);
            }

            try
            {
                // A failure while loading is logged rather than rethrown, which leaves Initialized
                // false but keeps the inventory and resource subscriptions active.
                InitializeBuildings(inventoryCache);
            }
            catch (Exception e)
            {
                Log.Error("{0}", e);
            }
        }

        /// <summary>
        /// Detaches every handler this model attached to its entries and currency entries. Any
        /// exception is swallowed so that base.OnDisposed still runs.
        /// </summary>
        protected override void OnDisposed()
        {
            try
            {
                foreach (var kv in slottedBuildingEntries)
                {
                    kv.Value.OnBuildingProductionModelChange -= OnBuildingProductionModelChanged;
                }
                foreach (var kv in fixedBuildingEntries)
                {
                    kv.Value.OnBuildingProductionModelChange -= OnBuildingProductionModelChanged;
                }
                var foodCurrencyEntry = CurrencyModel.GetOrCreateCurrencyEntry((long) ReservedDataID.CurrencyFood);
                var woodCurrencyEntry = CurrencyModel.GetOrCreateCurrencyEntry((long) ReservedDataID.CurrencyWood);
                var ironCurrencyEntry = CurrencyModel.GetOrCreateCurrencyEntry((long) ReservedDataID.CurrencyIron);
                var stoneCurrencyEntry = CurrencyModel.GetOrCreateCurrencyEntry((long) ReservedDataID.CurrencyStone);

                foodCurrencyEntry.PropertyChanged -= ResourcePropertyChanged;
                woodCurrencyEntry.PropertyChanged -= ResourcePropertyChanged;
                ironCurrencyEntry.PropertyChanged -= ResourcePropertyChanged;
                stoneCurrencyEntry.PropertyChanged -= ResourcePropertyChanged;
            }
            catch
            {
            }

            base.OnDisposed();
        }

        /// <summary>
        /// Loads all buildings from inventory cache
        /// </summary>
        /// <param name="inventoryCache">The inventory cache you should initialize the BuildingModel from.</param>
        private void InitializeBuildings(InventoryCache inventoryCache)
        {
            // Guards against a second load. Because keys are added with Add, a repeat call would
            // otherwise throw on duplicate keys.
            Guard.State.IsTrue(fixedBuildingEntries.Count == 0 && slottedBuildingEntries.Count == 0, "InitializeBuildings called on already-constructed BuildingModel");
            var fixedBuildings = inventoryCache.GetItems((long)ReservedDataID.BuildingBagFixed);
            var slottedBuildings = inventoryCache.GetItems((long)ReservedDataID.BuildingBagExternal);
            var buildingTable = StaticDataProvider.Get<BuildingTable>();

            // Fixed buildings are keyed by the DID that the entry reads from its item. A failed
            // item is logged and skipped, so one bad record doesn't stop the rest from loading.
            for (int i = 0; i < fixedBuildings.Count; i++)
            {
                var item = fixedBuildings[i];
                try
                {
                    BuildingModelEntry modelEntry = new BuildingModelEntry();
                    modelEntry.InitializeFromInventoryItem(item);
                    fixedBuildingEntries.Add(modelEntry.BuildingDID, modelEntry);
                }
                catch (Exception e)
                {
                    Log.Error("Failed adding [{0}]: {1}", item.item_def, e);
                }
            }
            // Slotted buildings are keyed by the item's slot. A second item in the same slot fails
            // on Add and is only logged.
            for (int i = 0; i < slottedBuildings.Count; i++)
            {
                var item = slottedBuildings[i];
                try
                {
                    BuildingModelEntry modelEntry = new BuildingModelEntry();
                    modelEntry.InitializeFromInventoryItem(item);
                    slottedBuildingEntries.Add(item.slot, modelEntry);
                }
                catch (Exception e)
                {
                    Log.Error("Failed adding [{0}]: {1}", item.item_def, e);
                }
            }
            // Must follow the fixed-bag load, since the castle lives in fixedBuildingEntries.
            UpdateCastleLevel();

            SetUpgradeRequirementsMetOnEntries();

            if (!Initialized)
            {
                Initialized = true;
            }
        }

        /// <summary>
        /// Asks every entry, fixed and slotted, to recompute whether its upgrade requirements are
        /// met. It runs after the load, after each building-bag update and on each resource change,
        /// so UpgradableBuildingSoftReqs and UpgradableBuildingHardReqs read fresh flags.
        /// </summary>
        private void SetUpgradeRequirementsMetOnEntries()
        {
            foreach (var entry in fixedBuildingEntries.Values)
            {
               entry.SetUpgradeRequirementsMet();
            }
            foreach (var entry in slottedBuildingEntries.Values)
            {               
                entry.SetUpgradeRequirementsMet();
            }
        }

        //This looks up and returns a FIXED building model entry with the given building. Note, it will create a new entry if one doesnt exist
        public BuildingModelEntry GetOrCreateBuildingEntryFromDataID(DataID building)
        {
            // A missing type gets a blank entry that stays in the dictionary. Callers such as
            // UpdateFixedBuildings then fill it from an item.
            BuildingModelEntry modelEntry;
            if (!fixedBuildingEntries.TryGetValue(building, out modelEntry))
            {
                modelEntry = new BuildingModelEntry();
                fixedBuildingEntries.Add(building, modelEntry);
            }
            return modelEntry;
        }

        /// <summary>
        /// Same get-or-create pattern keyed by slot. Nothing in this class removes entries, so a
        /// slot's entry persists even after its building is deleted.
        /// </summary>
        public BuildingModelEntry GetOrCreateBuildingEntryFromSlot(long slot)
        {
            BuildingModelEntry modelEntry;
            if (!slottedBuildingEntries.TryGetValue(slot, out modelEntry))
            {
                modelEntry = new BuildingModelEntry();
                slottedBuildingEntries.Add(slot, modelEntry);
            }
            return modelEntry;
        }

        //This looks up and returns a building model entry based on the item's slot. If the item has no slot, it returns the FIXED model for its item def
        public BuildingModelEntry GetOrCreateBuildingModelEntry(InventoryItem item)
        {
            // A positive slot selects the slotted dictionary. A slot of 0 or below is treated as a
            // fixed building and resolved through its item_def's DataID.
            if (item.slot > 0)
            {
                return GetOrCreateBuildingEntryFromSlot(item.slot);
            }
            DataID did = DataIDService.Current.GetDataIDByID(item.item_def);
            return GetOrCreateBuildingEntryFromDataID(did);
        }

        //Looks up a buildingmodelentry based on instance ID. Does NOT create an entry if one doesnt exist.
        public BuildingModelEntry GetBuildingModelEntryFromIID(long IID)
        {
            // Linear scan, slotted entries first, so if both dictionaries held the same IID the
            // slotted entry would be returned. Returns null when no entry matches.
            foreach (var entry in slottedBuildingEntries.Values)
            {
                if (entry.IID == IID)
                {
                    return entry;
                }
            }
            foreach (var entry in fixedBuildingEntries.Values)
            {
                if (entry.IID == IID)
                {
                    return entry;
                }
            }
            return null;
        }

        /// <summary>
        /// Called when items are updated in the inventory cache, to update the list of buildings
        /// </summary>
        /// <param name="args"> The details of the inventory update </param>
        private void HandleInventoryUpdate(object sender, InventoryUpdatedEventArgs args)
        {
            bool dirty = false;
            bool needsRequirementCheck = false;
            // A full refresh lists the whole bag, which lets the Update methods reset entries that
            // are missing from it.
            bool isFullRefresh = args.UpdateType == InventoryUpdateType.FullRefresh;

            if (args.BagType == ReservedDataID.BuildingBagExternal)
            {
                UpdateSlottedBuildings(args.BagContents, args.UpdateStamp, isFullRefresh);
                dirty = true;
                needsRequirementCheck = true;
            }
            else if (args.BagType == ReservedDataID.BuildingBagFixed)
            {
                UpdateFixedBuildings(args.BagContents, args.UpdateStamp, isFullRefresh);
                dirty = true;
                needsRequirementCheck = true;
            }
            // Runs for every inventory update, whatever the bag, so handlers on newly created
            // entries get attached.
            UpdateListeners();

            if (needsRequirementCheck)
            {
                SetUpgradeRequirementsMetOnEntries();
            }

            // Only updates to the two building bags raise BuildingModelUpdated. Updates to other
            // bags still refresh listeners but notify no one.
            if (dirty && BuildingModelUpdated != null)
                BuildingModelUpdated();

        }

        /// <summary> Used to handle updates of resources </summary>
        protected void ResourcePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any property change on the four resource entries re-runs the requirement check for
            // all buildings, whatever property changed.
            SetUpgradeRequirementsMetOnEntries();
        }

        /// <summary> Updates the listeners for all building model entries </summary>
        private void UpdateListeners()
        {
            foreach (KeyValuePair<long, BuildingModelEntry> kvp in slottedBuildingEntries)
            {
                // Removing before adding keeps exactly one subscription per entry. Removing a
                // handler that isn't attached does nothing, and a repeated call won't fire the
                // handler twice.
                kvp.Value.OnBuildingProductionModelChange -= OnBuildingProductionModelChanged;
                kvp.Value.OnBuildingProductionModelChange += OnBuildingProductionModelChanged;
            }
            foreach (KeyValuePair<DataID, BuildingModelEntry> kvp in fixedBuildingEntries)
            {
                kvp.Value.OnBuildingProductionModelChange -= OnBuildingProductionModelChanged;
                kvp.Value.OnBuildingProductionModelChange += OnBuildingProductionModelChanged;
            }
        }

        /// <summary> Handles notification of building upgrades from the building entries </summary>
        private void OnBuildingProductionModelChanged(BuildingProductionModel oldModel, BuildingProductionModel newModel)
        {
            // Only the transition from an existing production model to none is reported. A model
            // being replaced by another, or set from null, raises nothing.
            if (null != oldModel && null == newModel && BuildingUpgraded != null)
            {
                BuildingUpgraded(oldModel.BuildingModelEntry);
            }
        }

        /// <summary>
        /// Called when items are updated in the inventory cache, to update the fixed buildings list
        /// </summary>
        /// <param name="inventoryItems"> A list of all items to update </param>
        private void UpdateFixedBuildings(IList<InventoryItem> inventoryItems, ulong updateStamp, bool isFullRefresh)
        {
            // Each item is resolved by item_def to a DID and written into that type's entry,
            // creating it if needed. Deleted flags are not examined for fixed buildings.
            for (int i = 0; i < inventoryItems.Count; i++)
            {
                InventoryItem item = inventoryItems[i];
                try
                {
                    var DID = DataIDService.Current.GetDataIDByID(item.item_def);
                    BuildingModelEntry modelEntry = GetOrCreateBuildingEntryFromDataID(DID);
                    modelEntry.InitializeFromInventoryItem(item);
                }
                catch (Exception e)
                {
                    Log.Error("Exception while updating building [{0}]\n{1}", item.item_def, e);
                }
            }

            // Refreshes the mirrored castle level after every fixed-bag update. Slotted updates
            // don't touch it.
            UpdateCastleLevel();

            // On a full refresh, fixed entries that this update did not restamp are reset by
            // ResyncBuildings.
            if (isFullRefresh)
                ResyncBuildings(fixedBuildingEntries.Values, updateStamp);
        }

        /// <summary>
        /// Called when items are updated in the inventory cache, to update the slotted buildings list
        /// </summary>
        /// <param name="inventoryItems"> A list of all items to update </param>
        private void UpdateSlottedBuildings(IList<InventoryItem> inventoryItems, ulong updateStamp, bool isFullRefresh)
        {
            for (int i = 0; i < inventoryItems.Count; i++)
            {
                InventoryItem item = inventoryItems[i];
                try
                {
                    // The entry for the item's slot is created if new. A deleted item resets the
                    // entry in place instead of removing it, so the slot stays in the dictionary
                    // as an empty entry.
                    BuildingModelEntry modelEntry = GetOrCreateBuildingEntryFromSlot(item.slot);
                    if (!item.is_deleted)
                    {
                        modelEntry.InitializeFromInventoryItem(item);
                    }
                    else
                    {
                        modelEntry.Reset();
                    }
                }
                catch (Exception e)
                {
                    Log.Error("Exception while updating building [{0}]\n{1}", item.item_def, e);
                }
            }
            if (isFullRefresh)
                ResyncBuildings(slottedBuildingEntries.Values, updateStamp);
        }


        private void UpdateCastleLevel()
        {
            // The castle is looked up under ReservedDataID.Castle among the fixed entries. If it
            // is absent, CurrentCastleLevel keeps its previous value and only a warning is logged.
            BuildingModelEntry castleEntry;
            if (fixedBuildingEntries.TryGetValue(ReservedDataID.Castle, out castleEntry))
            {
                CurrentCastleLevel = castleEntry.Level;
            }
            else
            {
                Log.Warn("Failed to retrieve castle building level");
            }
        }

        /// <summary>
        /// Reset any building entries that lost an item in the bag
        /// </summary>
        /// <param name="entries"> A list of all building entries of the corresponding bag </param>
        /// <param name="currentStamp"> The current stamp of inventory cache </param>
        private void ResyncBuildings(IEnumerable<BuildingModelEntry> entries, ulong currentStamp)
        {
            foreach (BuildingModelEntry modelEntry in entries)
            {
                // Entries stamped before this refresh were not in the bag it listed. For example,
                // with a refresh stamp of 7, a non-empty entry whose ItemStamp is 5 is reset,
                // while one stamped 7 is kept. Empty entries are skipped.
                if (modelEntry.IsNotEmpty && modelEntry.ItemStamp < currentStamp)
                {
                    modelEntry.Reset();
                }
            }
        }

        /// <summary>
        /// Serializes this instance of BuildingModel into a String object
        /// </summary>
        /// <returns>A string representing all the building model entries in this
        /// instance of the building model, in JSON format</returns>
        public override string ToString()
        {
            // Because the class opts in to JSON serialization, only the two dictionaries marked
            // JsonProperty appear in the output, indented.
            return JsonConvert.SerializeObject(this, new JsonSerializerSettings() { Formatting = Formatting.Indented });
        }

        /// <summary>
        /// Determines if the provided building def is a slotted building
        /// </summary>
        /// <param name="buildingDef">Data ID of a building</param>
        /// <returns>True iff the building is a slotted building</returns>
        private bool IsSlottedBuilding(DataID buildingDef)
        {
            return !IsFixedBuilding(buildingDef);
        }

        /// <summary>
        /// Determines if the provided building def is a fixed building
        /// </summary>
        /// <param name="buildingDef">DataID of a building</param>
        /// <returns>True iff the building is a fixed building</returns>
        private bool IsFixedBuilding(DataID buildingDef)
        {
            // Throws for an invalid DataID, and throws again if the building table has no row for
            // it. Every public method that classifies a DID therefore throws for unknown types.
            Guard.Argument.IsTrue(buildingDef.IsValid(), "buildingDef", "Invalid DataID");

            BuildingTable buildingTable = StaticDataProvider.Get<BuildingTable>();
            Building building = buildingTable.Get(buildingDef);
            Guard.State.IsNotNull(building, "No static data found for {0}", buildingDef);
            // A building counts as fixed when its static PlatformType equals the fixed bag's ID.
            // Any other platform type counts as slotted.
            return ReservedDataID.BuildingBagFixed == building.PlatformType;
        }

        public BuildingModelEntry GetHighestLevelModelEntryForBuildingDID(DataID buildingType)
        {
            // Starts from Empty as the not-found result. For a fixed type with no entry,
            // TryGetValue overwrites this with null, so this method can return null as well as
            // Empty.
            BuildingModelEntry highestLevelModelEntry = BuildingModelEntry.Empty;
            if (IsFixedBuilding(buildingType))
            {
                fixedBuildingEntries.TryGetValue(buildingType, out highestLevelModelEntry);
            }
            else
            {
                // Picks, among slotted entries of this type, the one with the highest Level. For
                // example, entries at levels 2, 5 and 3 yield the level-5 entry.
                var entryByLevel =
                    slottedBuildingEntries.Values.Where(bme => bme.BuildingDID == buildingType).OrderByDescending(x => x.Level);
                if (entryByLevel.Any())
                    highestLevelModelEntry = entryByLevel.First();
            }
            return highestLevelModelEntry;
        }

        public BuildingModelEntry GetFirstUnbuiltModelEntryForBuildingDID(DataID buildingType)
        {
            if (IsFixedBuilding(buildingType))
            {
                BuildingModelEntry modelEntry;
                // A fixed type counts as unbuilt only if its entry exists and is empty. Otherwise
                // the caller gets Empty.
                if (fixedBuildingEntries.TryGetValue(buildingType, out modelEntry) && modelEntry.IsEmpty)
                {
                    return modelEntry;
                }
                return BuildingModelEntry.Empty;
            }

            // For slotted types the search doesn't filter by building type, so the first empty
            // slot of any kind is returned, or Empty when every slot is occupied.
            return slottedBuildingEntries.Values.FirstOrDefault(modelEntry => modelEntry.IsEmpty) ?? BuildingModelEntry.Empty;
        }

        public ICommand DestroySelectedBuildingCommand
        {
            get
            {
                return destroySelectedBuildingCommand ?? (destroySelectedBuildingCommand = new RelayCommand((arg) => DestroySelectedBuilding()));
            }
        }
        private void DestroySelectedBuilding()
        {
            Log.Error("Destroy building functionality not implemented");

            panelViewService.PanelViewStack.ClearPanels();
            panelViewService.PanelViewQueue.ClearPanels();
            buildingSelectionService.ClearSelection();
        }

        public ICommand CancelUpgradeCommand
        {
            get
            {
                // Created lazily and cached like the destroy command. Executing it shows a
                // confirmation dialog instead of cancelling right away.
                return cancelUpgradeCommand ?? (cancelUpgradeCommand = new RelayCommand((arg) => CancelUpgradeConfirm()));
            }
        }
        private void CancelUpgradeConfirm()
        {
            string body = LocalizationService.Current.Get("CANCEL_UPGRADE_BODY", true);
            string title = LocalizationService.Current.Get("CANCEL_UPGRADE", true);
            string accept = LocalizationService.Current.Get("ACCEPT_TEXT", true);
            // Only the accept callback starts the cancel. The promise it returns is not kept here,
            // since failures are already handled inside CancelConstructionDeferred.
            DialogUtils.ConfirmDialog(body, null, null, title, accept, null, null, () => { CancelConstructionDeferred(); }, null, PanelType.ConfirmDialog);
        }

        public IPromise CancelConstructionDeferred()
        {
            // Requires a selected building that has a production model, because both are
            // dereferenced before any request is sent.
            BuildingModelEntry buildingModelEntry = buildingSelectionService.SelectedBuilding;

            long buildingID = buildingModelEntry.IID;
            DataID buildingDID = buildingModelEntry.BuildingDID;
            // The ID, type and remaining time are captured before the request, so the analytics
            // call reports the state at the moment of cancelling. The later cast to int truncates,
            // so 12.9 seconds is reported as 12.
            float secondsRemaining = buildingModelEntry.ProductionModel.SecondsRemaining;
            var promise = buildingService.CancelConstructionDeferred(buildingID).Then(unityTaskScheduler, (inventoryResponse) =>
                {
                    // The server's inventory response is applied as a partial update, which flows
                    // back through the inventory cache rather than editing entries here.
                    inventoryCache.UpdateInventory(inventoryResponse, InventoryUpdateType.Partial);

                    float cancelRefund = StaticDataProvider.Get<GameConstantTable>()
                        .Get((long)ReservedDataID.GameConstantCancelBuildingRefund)
                        .Value;
                    AnalyticEventUtils.TimerCanceled(buildingID.ToString(), buildingDID, CanceledType.building, (int)secondsRemaining, cancelRefund);

                });

            // The returned promise carries the Catch, so a failed request or continuation is
            // logged and sent to the common error handler instead of reaching the caller's chain.
            return promise
                .Catch((exc) =>
                {
                    Log.Error("CancelConstruction on building id [{0}] failed. \n{1}", buildingID, exc);
                    CommonErrorHandler.Handle(exc);
                });
        }
        #endregion

        /// <summary> The current level of the Castle </summary>
        public int CurrentCastleLevel
        {
            get { return currentCastleLevel; }
            // SetProperty raises the change notification for CurrentCastleLevel, so bound views
            // follow castle updates.
            set { SetProperty(ref currentCastleLevel, value, "CurrentCastleLevel"); }
        }
        private int currentCastleLevel;

        #region Helpers

        public NotifyList<BuildingModelEntry> GetBuildingEntriesForDID(DataID buildingDID)
        {
            // Returns a new list on each call. A fixed type yields at most one entry, while a
            // slotted type yields every slot currently holding that type.
            NotifyList<BuildingModelEntry> entries = new NotifyList<BuildingModelEntry>();

            if (IsFixedBuilding(buildingDID))
            {
                BuildingModelEntry fixedBuildingModelEntry = null;
                if (fixedBuildingEntries.TryGetValue(buildingDID, out fixedBuildingModelEntry))
                {
                    entries.Add(fixedBuildingModelEntry);
                }
                else
                {
                    Log.Trace("Failed to get building entry for fixed building [{0}]", buildingDID);
                }
            }
            else
            {
                foreach (var slottedBuildingEntry in slottedBuildingEntries.Values)
                {
                    if (slottedBuildingEntry.BuildingDID.Equals(buildingDID))
                        entries.Add(slottedBuildingEntry);
                }
            }

            return entries;
        }

        public int GetBuildingCount(DataID buildingType)
        {
            // For fixed types the count is 1 only when an entry exists and is not empty, and 0
            // otherwise.
            if (IsFixedBuilding(buildingType))
            {
                BuildingModelEntry modelEntry;
                fixedBuildingEntries.TryGetValue(buildingType, out modelEntry);
                return (null != modelEntry && modelEntry.IsNotEmpty) ? 1 : 0;
            }

            int result = 0;
            // For slotted types, every entry whose BuildingDID matches is counted, without an
            // emptiness check.
            foreach (var entry in slottedBuildingEntries)
            {
                if (entry.Value.BuildingDID == buildingType)
                {
                    result++;
                }
            }
            return result;
        }

        /// <summary> Transitions to the scene of the specified building and
        /// selects the building </summary>
        public void GoToBuilding(DataID buildingDID, bool changeScenes = true)
        {
            // Prefers the highest-level built instance and falls back to an unbuilt entry. Returns
            // without action when neither exists.
            BuildingModelEntry entry = BuildingEntryForDID(buildingDID);
            if (null == entry)
            {
                return;
            }
            // An unbuilt slotted entry has no building type, so a new entry for the requested type
            // is made on that slot's game object, letting the selection show what to build there.
            if (entry.BuildingDID == DataID.Invalid)
            {
                entry = new BuildingModelEntry(buildingDID, 0, entry.GameObject);
            }
            GoToBuildingModelEntry(entry, changeScenes);
        }

        public BuildingModelEntry BuildingEntryForDID(DataID buildingDID)
        {
            BuildingModelEntry modelEntry = GetHighestLevelModelEntryForBuildingDID(buildingDID);
            if (BuildingModelEntry.Empty == modelEntry)
            {
                modelEntry = GetFirstUnbuiltModelEntryForBuildingDID(buildingDID);
                if (BuildingModelEntry.Empty == modelEntry)
                {
                    return null;
                }
            }
            return modelEntry;
        }

        public void GoToBuildingModelEntry(BuildingModelEntry modelEntry, bool changeScenes = true)
        {
            var go = modelEntry.GameObject;
            // An entry without a game object cannot be selected, so the call is logged and
            // abandoned.
            if (null == go)
            {
                Log.Error("We tried to go to {0} but it doesn't have a game object to target", modelEntry.BuildingStaticData.Name);
                return;
            }
            // Outside the city, and only when changeScenes is true, the city scene is loaded first
            // and selection waits for the transition to finish. If changeScenes is false,
            // selection happens right away even outside the city.
            if (GameModeManager.Current.CurrentMode != eGameMode.City && changeScenes) //If it's not loaded, load city and then move to the selected building...
            {
                SceneTransitionVisualManager.Instance.TransitionScenesDeferred(eGameMode.City).
                    Then(() =>
                        {
                            PanelViewService.Current.PanelViewStack.ClearPanels();
                            PlatformBase iPlatform = go.GetComponent<PlatformBase>();
                            iPlatform.SelectThisPlatform(modelEntry);
                        });
            } else //We are in the city so just go directly
            {
                PanelViewService.Current.PanelViewStack.ClearPanels();
                PlatformBase iPlatform = go.GetComponent<PlatformBase>();
                iPlatform.SelectThisPlatform(modelEntry);
            }
        }

        /// <summary> Returns the first building entry with met "soft" reqs </summary>
        public DataID UpgradableBuildingSoftReqs()
        {
            // Fixed buildings are searched before slotted ones, and the first flagged entry's DID
            // is returned. DataID.Invalid means none qualify. The result relies on flags set by
            // the last requirement check.
            foreach (BuildingModelEntry entry in fixedBuildingEntries.Values)
            {
                if (entry.UpgradeSoftMet)
                {
                    return entry.BuildingDID;
                }
            }
            foreach (BuildingModelEntry entry in slottedBuildingEntries.Values)
            {
                if (entry.UpgradeSoftMet)
                {
                    return entry.BuildingDID;
                }
            }
            return DataID.Invalid;
        }

        /// <summary> Returns the first building entry with met "hard" reqs </summary>
        public DataID UpgradableBuildingHardReqs()
        {
            // Same search order and fallback as the soft-requirement search, but reads the
            // hard-requirement flag.
            foreach (BuildingModelEntry entry in fixedBuildingEntries.Values)
            {
                if (entry.UpgradeHardMet)
                {
                    return entry.BuildingDID;
                }
            }
            foreach (BuildingModelEntry entry in slottedBuildingEntries.Values)
            {
                if (entry.UpgradeHardMet)
                {
                    return entry.BuildingDID;
                }
            }
            return DataID.Invalid;
        }
        #endregion
    }

}
