/*
 * Client-side state for one placed building, exposed to the UI through property change
 * notifications. InitializeFromInventoryItem is the main entry point: it sets identity fields from
 * a server inventory item, creates or clears each activity sub-model (production, harvesting,
 * training, crafting, healing, researching), fetches prefabs and then recomputes CanUpgrade. The
 * activity flags drive CanUpgrade, and IsUpgrading also refreshes destroyability and the upgrade
 * requirement flags. Finishing an upgrade early goes from a confirm dialog command into
 * FinishNowDeferred. That method calls the building service and pushes the response into the
 * inventory cache.
 */
using System;
using System.Collections.Generic;
using Turbine.Bindings;
using GameClient.PushNotifications;

using UnityEngine;
using ILogger = Turbine.Logging.ILogger;
using Turbine.ComponentModel;
using Turbine;
using GameShared;
using BuildingServiceClient;
using Turbine.DependencyInjection;
using Turbine.Logging;
using Newtonsoft.Json;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Tasks;

namespace GameClient {
    /// <summary>
    /// Opt-in serialization writes only members marked JsonProperty: m_buildingDID, m_level, IID
    /// and ProductionModel.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class BuildingModelEntry : DisposableNotificationObject{
		/// <summary>
		/// Shared placeholder instance. Its parameterless constructor calls Reset, which leaves
		/// BuildingDID Invalid, so IsEmpty is true.
		/// </summary>
		static public BuildingModelEntry Empty = new BuildingModelEntry ();

        /// <summary>
        /// Registered targets let bindingsCollection push IsHealing and IsResearching one way from
        /// the global HealingModel and ResearchModel services into this entry.
        /// </summary>
        public static readonly IBindingTarget IsHealingProperty = PropertyBindingTarget.Register<BuildingModelEntry>("IsHealing");
        public static readonly IBindingTarget IsResearchingProperty = PropertyBindingTarget.Register<BuildingModelEntry>("IsResearching");

        /// <summary>
        /// Created lazily by the healing or researching initializer, whichever runs first for this
        /// building.
        /// </summary>
        public BindingsCollection bindingsCollection;

        private ILogger Log;

        /// <summary>
        /// Key of the ProgressionTable row that maps a level to its plaque sprite name.
        /// </summary>
        private const string plaqueSpriteProgName = "prog_Plaque_Sprite";

	    #region Properties

        [JsonProperty]
        private DataID m_buildingDID = DataID.Invalid;
        [JsonProperty]
        private int m_level = -1;

        private string plaqueSprite;
        private long slot;
        public DateTime lastUse;

        private bool canUpgrade = true;

        /// <summary>
        /// Inventory bag holding this building type's training items. The BuildingDID setter
        /// derives it by appending "_training" to the DID's ID, so it is keyed by building type,
        /// not by IID.
        /// </summary>
        private long trainingBagID;

        /// <summary>
        /// Reported as the production type in the timer-rushed analytics event.
        /// </summary>
        private string productionType = "Building";

        private GameObject buildingPrefab;
        private GameObject nextLevelBuildingPrefab;

        public bool isDestroyable;

        /// <summary>
        /// Reset to null by the promise's Always handler, so a non-null value means a gathering
        /// request is still pending.
        /// </summary>
        private IPromise gatheringPromise;

        #endregion

        #region Constructors

        /// <summary>
        /// Subscribes OnModelChanged so that replacing ProductionModel detaches the old model and
        /// attaches the new one. Reset then brings every tracked field to its empty state.
        /// </summary>
        public BuildingModelEntry ()
		{            
            Log = LogManager.GetLogger<BuildingModelEntry>();
            OnBuildingProductionModelChange += OnModelChanged;
            Reset ();
		}

        /// <summary>
        /// Level is assigned before BuildingDID, so the Level setter still sees an Invalid DID and
        /// skips its upgrade effects. It only looks up the plaque sprite. The prefab fetch then
        /// uses both values.
        /// </summary>
        public BuildingModelEntry(GameShared.DataID did, int level) {
            Log = LogManager.GetLogger<BuildingModelEntry>();
            Level = level;
            BuildingDID = did;
            FetchPrefabFromAssetBundle ();
        }

        public BuildingModelEntry(GameShared.DataID did, int level, GameObject target) : this(did, level) {
            GameObject = target;
        }

        /// <summary>
        /// Removes the handler added by the parameterless constructor before base disposal.
        /// </summary>
        protected override void OnDisposed() {
            OnBuildingProductionModelChange -= OnModelChanged;
            base.OnDisposed();
        }

        public DataID BuildingDID 
        {
            get { return m_buildingDID; }
            // Invalid clears the static data. Any other ID loads the Building row, recomputes
            // IsDestroyable and derives trainingBagID. SetProperty runs last, so listeners to
            // BuildingDID already see the matching BuildingStaticData.
            private set {
                if (DataID.Invalid == value) {
                    BuildingStaticData = null;
                }
                else {
                    BuildingTable table = StaticDataProvider.Get<BuildingTable>();
                    BuildingStaticData = table.Get((long)value);

                    UpdateIsDestroyable();
                    trainingBagID = DataID.GetOrCreate(value.ID + "_training").ID;
                }
                SetProperty(ref m_buildingDID, value, "BuildingDID");
            }
        }

        public int Level 
        {
            get { return m_level; }
            private set { 
                // Runs only when the level actually changes. The plaque index is Level - 1, so
                // level 1 reads entry 0.
                if(SetProperty(ref m_level, value, "Level")) {
                    try {
                        var plaqueProg = StaticDataProvider.Get<ProgressionTable>().Get<string>(DataID.GetOrCreate(plaqueSpriteProgName));
                        PlaqueSprite = plaqueProg.GetValue(Level - 1);

                        //When we level up reset the particles and play sfx
                        if (BuildingModel.Current.Initialized && Level > 0 && BuildingDID != DataID.Invalid) {
                            //Level the thing
                            var vfxName = BuildingStaticData.UpgradeVfx;
                            CreateParticles(vfxName);
                            PlayUpgradeSFX();

                            //check upgrade quests completed on building level increase
                            QuestModel.Current.OnBuildingUpgrade(this);

                            // The castle never gets a building notification, and nothing is queued
                            // when no notification queue exists.
                            if (BuildingDID != ReservedDataID.Castle && PanelViewService.Current.NotificationQueue != null) {
                                PanelViewService.Current.NotificationQueue.EnqueueNotificationModel(new BuildingNotificationModel(this), 0);
                            }
                        }
                    }
                    catch(Exception exc) {
                        // A failure anywhere above is logged and swallowed, and m_level keeps the
                        // new value.
                        Log.Error("Failure when setting building level: {0}", exc.Message);
                    }
                }
            }
        }

        public string PlaqueSprite {
            get { return plaqueSprite; }
            set { SetProperty(ref plaqueSprite, value, "PlaqueSprite"); }
        }

        [JsonProperty]
        public long IID { get; private set; }

        public long Slot { 
            get { return slot; }
            set { SetProperty(ref slot, value, "Slot"); }
        }

        public DateTime LastUse {
            get { return lastUse; }
            set { SetProperty(ref lastUse, value, "LastUse"); }
        }

        public GameObject BuildingPrefab {
            get { return buildingPrefab; }
            private set { SetProperty( ref buildingPrefab, value, "BuildingPrefab"); }
        }

        public GameObject NextLevelBuildingPrefab {
            get { return nextLevelBuildingPrefab; }
            private set { SetProperty( ref nextLevelBuildingPrefab, value, "NextLevelBuildingPrefab"); }
        }

        public GameObject GameObject {
            get;
            set;
        }

        private BuildingProductionModel m_productionModel;
        [JsonProperty]
        public BuildingProductionModel ProductionModel {
            get { return m_productionModel; }
            // The change delegate is handed to SetProperty, so OnModelChanged sees the old and new
            // models. IsUpgrading simply tracks whether a production model exists.
            private set { if(SetProperty( ref m_productionModel, value, "ProductionModel", OnBuildingProductionModelChange )){
                    IsUpgrading = null != ProductionModel;
                }
            }
        }

        public int BuildTime {
            get {
                // Build time for reaching the next level. It needs BuildingStaticData to be set.
                return BuildingStaticData.GetTimeToUpgradeForLevel(Level + 1);
            }
        }

        public bool IsDestroyable {
            get { return isDestroyable; }
            set { SetProperty(ref isDestroyable, value, "IsDestroyable"); }
        }

        public IPromise GatheringPromise {
            get { return gatheringPromise; }
            set {
                gatheringPromise = value;
                // Once the promise settles, with success or failure, the field is cleared so the
                // next gathering can be assigned.
                gatheringPromise.Always(delegate (Exception exc) {
                    gatheringPromise = null;
                });
            }
        }


        #endregion

        #region Members

        /// <summary>
        /// Public delegate field invoked with (old, new) when ProductionModel changes. The
        /// parameterless constructor adds OnModelChanged to it.
        /// </summary>
        public Action<BuildingProductionModel, BuildingProductionModel> OnBuildingProductionModelChange;

        private void OnModelChanged(BuildingProductionModel oldModel, BuildingProductionModel newModel) {
            if (null != oldModel) {
                // The old model is detached before the new one is attached.
                oldModel.Detach();
            }
            if (null != newModel) {
                newModel.Attach();
            }
        }

        private void UpdateIsDestroyable()
        {
            // Nothing is destroyable while upgrading or without static data. Otherwise only
            // buildings on the BuildingBagFixed platform type are kept.
            if (IsUpgrading || BuildingStaticData == null) {
                IsDestroyable = false;
                return;
            }

            IsDestroyable = !BuildingStaticData.PlatformType.Equals(ReservedDataID.BuildingBagFixed);
        }

        //Fetches four the current and NEXT level
        private void FetchPrefabFromAssetBundle () {
            // Without static data, both prefab references are cleared.
            if (BuildingStaticData == null) {
                BuildingPrefab = null;
                NextLevelBuildingPrefab = null;
                return;
            }
            // Invalid DID or a negative level, such as the -1 set by Reset, is refused with a
            // warning.
            if (BuildingDID == DataID.Invalid || Level < 0) {
                BuildingPrefab = null;
                NextLevelBuildingPrefab = null;
                Log.Warn("Refusing to fetch {0} at level {1}", BuildingDID.Name, Level);
                return;
            }

            string assetName = BuildingStaticData.GetPrefabForLevel(Level);
            string nextLevelAssetName = BuildingStaticData.GetPrefabForLevel(Level + 1);

            // An empty asset name for the current level clears only BuildingPrefab and stops
            // before touching NextLevelBuildingPrefab.
            if (string.IsNullOrEmpty (assetName)) {
                BuildingPrefab = null;
                return;
            }

            if (string.IsNullOrEmpty(nextLevelAssetName)) {
                NextLevelBuildingPrefab = null;
            }

            // An asset missing from the bundles is treated like an empty name.
            if (!AssetBundleUtils.HasAsset(assetName)) {
                BuildingPrefab = null;
                return;
            }

            // Loading is asynchronous, so BuildingPrefab keeps its previous value until the fetch
            // completes.
            AssetBundleUtils.FetchAssetDeferred<GameObject>(assetName).Then (delegate(GameObject go) {
                BuildingPrefab = go;
            });

            //Fetch the next building prefab, but make sure the name is different by performing an equals comparison
            if(nextLevelAssetName != null && assetName != nextLevelAssetName) {
                // If two levels share one asset, for example levels 3 and 4 both naming the same
                // prefab, NextLevelBuildingPrefab is left as it was.
                AssetBundleUtils.FetchAssetDeferred<GameObject>(nextLevelAssetName).Then(delegate (GameObject ngo) {
                    NextLevelBuildingPrefab = ngo;
                });
            }
        }

        #region Models

        private BuildingTrainingModel trainingModel;
		/// <summary>
		/// IsTraining mirrors whether a training model exists, and its setter recomputes
		/// CanUpgrade.
		/// </summary>
		public BuildingTrainingModel TrainingModel { 
			get{ return trainingModel; } 
			set{
				if(SetProperty (ref trainingModel, value, "TrainingModel")){
					IsTraining = null != TrainingModel;
				}			
			}
		}

        private BuildingCraftingModel craftingModel;
        /// <summary>
        /// IsCrafting mirrors whether a crafting model exists.
        /// </summary>
        public BuildingCraftingModel CraftingModel {
            get { return craftingModel; }
            set {
                if (SetProperty(ref craftingModel, value, "CraftingModel")) {
                    IsCrafting = null != CraftingModel;
                }
            }
        }

        private BuildingHealingModel healingModel;
        /// <summary>
        /// The healing flag is not derived here. IsHealing comes from the binding set up in
        /// InitializeHealingModelFromItem.
        /// </summary>
        public BuildingHealingModel HealingModel {
            get { return healingModel; }
            set {
                SetProperty(ref healingModel, value, "HealingModel");
            }
        }

        private BuildingResearchingModel researchingModel;
        public BuildingResearchingModel ResearchingModel {
            get { return researchingModel; }
            set {
                SetProperty(ref researchingModel, value, "ResearchingModel");
            }
        }

        private bool isHealing;
        public bool IsHealing {
            get { return isHealing; }
            set {
                if (SetProperty(ref isHealing, value, "IsHealing")) {
                    UpdateCanUpgrade();
                }
            }
        }

        private bool isTraining;
        public bool IsTraining {
            get { return isTraining; }
            set {
                if (SetProperty(ref isTraining, value, "IsTraining")) {
                    UpdateCanUpgrade();
                    // When training ends while this building is selected, open panels are closed
                    // and the selection is dropped.
                    if (!IsTraining && ServiceProvider.Current.GetRequiredService<BuildingSelectionService>().SelectedBuilding == this) {
                        ServiceProvider.Current.GetRequiredService<PanelViewService>().PanelViewStack.ClearPanels();
                        ServiceProvider.Current.GetRequiredService<BuildingSelectionService>().ClearSelection();
                    }
                }
            }
        }

        private bool isCrafting;
        public bool IsCrafting {
            get { return isCrafting; }
            set {
                if (SetProperty(ref isCrafting, value, "IsCrafting")) {
                    UpdateCanUpgrade();
                }
            }
        }

        private bool isResearching;
        public bool IsResearching {
            get { return isResearching; }
            set {
                if (SetProperty(ref isResearching, value, "IsResearching")) {
                    UpdateCanUpgrade();
                }
            }
        }

        private bool isUpgrading;
        public bool IsUpgrading {
            get { return isUpgrading; }
            set {
                // Upgrading affects three derived states, so all three are recomputed on each
                // change.
                if (SetProperty(ref isUpgrading, value, "IsUpgrading")) {
                    UpdateCanUpgrade();
                    UpdateIsDestroyable();
                    SetUpgradeRequirementsMet();
                }
            }
        }

        public bool CanUpgrade {
            get { return canUpgrade; }
            set { SetProperty(ref canUpgrade, value, "CanUpgrade"); }
        }

        private int maxBuildingLevel;
        public int MaxBuildingLevel {
            get {
                // Read lazily from GameConstantTable. Zero doubles as "not loaded yet", so a
                // stored constant of 0 would be re-read on every access.
                if (maxBuildingLevel == 0) {
                    maxBuildingLevel = (int)StaticDataProvider.Get<GameConstantTable>().Get((long)GameShared.DataID.GetOrCreate("MaxBuildingLevel")).Value;
                }
                return maxBuildingLevel;
            }
        }

        public void UpdateCanUpgrade()
        {
            //Add just a general bool here - tons of possible reasons to disable upgrades
            CanUpgrade = !IsUpgrading && null == TrainingModel && null == CraftingModel && !IsHealing && Level < MaxBuildingLevel && !IsResearching && BuildingStaticData.IsUpgradeable;
        }

        private BuildingHarvestingModel m_harvestingModel;
        public BuildingHarvestingModel HarvestingModel {
            get { return m_harvestingModel; }
            private set { SetProperty( ref m_harvestingModel, value, "HarvestingModel"); }
        }

        /// <summary>
        /// Property name raised when HarvestingModel changes, for subscribers that filter change
        /// events by name.
        /// </summary>
        public const string HarvestingModelPropertyName = "HarvestingModel";

        #endregion

        /// <summary>
        /// Building row from BuildingTable, kept in step by the BuildingDID setter.
        /// </summary>
        public Building BuildingStaticData {
            get; set;
        }

        /// <summary>
        /// update_stamp of the last inventory item applied. InitializeFromInventoryItem uses it to
        /// ignore older items.
        /// </summary>
        public ulong ItemStamp { get; private set; }

        public void Reset() {
            // Fields return to the empty state. The sub-models for crafting, healing and
            // researching are not touched here.
            BuildingStaticData = null;

            BuildingDID = DataID.Invalid;
            Level = -1;
            IID = 0;
            LastUse = DateTime.MinValue;
            ProductionModel = null;
            TrainingModel = null;
            HarvestingModel = null;
            ItemStamp = 0;

            BuildingPrefab = null;
            NextLevelBuildingPrefab = null;
        }

        public override string ToString () {
			return String.Format ("ID [{0}] DID [{1}] Level [{2}]", IID, BuildingDID, Level);
		}

        public void InitializeFromInventoryItem (InventoryItem item) {
            // Only strictly older items are skipped. With ItemStamp 5, an item stamped 4 is
            // ignored and one stamped 5 is applied again.
            if (item.update_stamp < ItemStamp) {
                return;
            }

            // The DID goes first so static data and trainingBagID are ready for the Level setter
            // and the sub-model initializers. The guard throws when the lookup yields the default
            // value.
            BuildingDID = DataIDService.Current.GetDataIDByID(item.item_def);
            Guard.State.IsNotDefault(BuildingDID, "Failed to get building id for \"{0}\".", item.item_def);
            
            Level = item.level;
            IID = item.id;
            LastUse = item.last_used;
            ItemStamp = item.update_stamp;
            Slot = item.slot;
		    
            // Each initializer catches and logs its own exceptions, so one failing sub-model does
            // not stop the rest.
            InitializeProductionModelFromItem (item);
            InitializeHarvestingModelFromItem (item);
            InitializeTrainingModelFromItem (item);
            InitializeCraftingModelFromItem (item);
            InitializeHealingModelFromItem (item);
            InitializeResearchingModelFromItem(item);
            
            // The prefab fetch needs the final DID and Level. UpdateCanUpgrade comes last because
            // it reads the models created above.
            FetchPrefabFromAssetBundle ();
            UpdateCanUpgrade();
        }

        private void InitializeProductionModelFromItem (InventoryItem item) {
			try {
				// An in-progress entry means an upgrade is running. Creating the model therefore
				// also sets IsUpgrading.
				if(null != item.in_progress) {
					ProductionModel = new BuildingProductionModel(this, item);
				} else {
					ProductionModel = null;
				}
			} catch (Exception ex) {
				Log.Error ("Failed to InitializeProductionModelFromItem: {0}", ex.Message);
            }
		}

        private void InitializeHarvestingModelFromItem (InventoryItem item) {
			try {
                // Only buildings whose static data says they produce currency get a harvesting
                // model.
                if (BuildingStaticData != null && BuildingStaticData.DoesProduceCurrency) {
                    HarvestingModel = new BuildingHarvestingModel(item, BuildingStaticData);
				} else {
					HarvestingModel = null;
				}
			} catch (Exception ex) {
				Log.Error ("Failed to InitializeHarvestingModelFromItem: {0}", ex.Message);
            }
		}

		private void InitializeTrainingModelFromItem(InventoryItem item) {
			try {
                    InventoryCache inventoryCache = ServiceProvider.Current.GetRequiredService<InventoryCache>();
                    // Only the first item of this building type's training bag is used.
                    var troopItems = inventoryCache.GetItems(trainingBagID);
                    if (0 != troopItems.Count) {
                        TrainingModel = new BuildingTrainingModel(this, troopItems[0]);
                    }
                    else {
                        TrainingModel = null;
                    }
                    
			} catch (Exception ex) {
				Log.Error ("Failed to InitializeTrainingModelFromItem: {0}", ex.Message);
            }
		}

        private void InitializeCraftingModelFromItem (InventoryItem item) {
            try {
                // Crafting applies only to the forge. Every other building has its crafting model
                // cleared.
                if (!BuildingDID.Equals(ReservedDataID.ForgeBuilding)) {
                    CraftingModel = null;
                    return;
                }

                var inventoryCache = ServiceProvider.Current.GetRequiredService<InventoryCache>();
                var forgeBagItems = inventoryCache.GetItems((long)ReservedDataID.CraftingBag);

                if (0 != forgeBagItems.Count) {
                    // A new model is built when none exists or the bag's first item differs from
                    // the current target. Otherwise the existing instance only refreshes its
                    // timer.
                    if (CraftingModel == null || forgeBagItems[0].id != CraftingModel.ProductionTarget) {
                        CraftingModel = new BuildingCraftingModel(this, forgeBagItems[0]);
                    } else {
                        CraftingModel.UpdateTimerStatus(forgeBagItems[0]);
                    }
                }
                else {
                    CraftingModel = null;
                }
            } catch (Exception ex) {
                Log.Error("Failed to InitializeCraftingModelFromItem: {0}", ex.Message);
            }
        }

        private void InitializeHealingModelFromItem(InventoryItem item) {
            try {
                if (!BuildingDID.Equals(ReservedDataID.MedicTent)) {
                    this.HealingModel = null;
                    return;
                }

                // The bindings collection is shared with researching and created by whichever
                // initializer needs it first.
                if (bindingsCollection == null) {
                    bindingsCollection = new BindingsCollection(this);
                }
                if (this.HealingModel == null) {
                    // An existing healing model is kept across re-initialization.
                    this.HealingModel = new BuildingHealingModel(this);
                }
                // One-way binding from the global HealingModel's IsHealing into this entry's
                // IsHealing, which then feeds UpdateCanUpgrade.
                var binding = Binding.Create(ServiceProvider.Current.GetRequiredService<HealingModel>(), "IsHealing", BindingMode.OneWay);
                bindingsCollection.SetBinding(IsHealingProperty, binding);
            } catch (Exception ex) {
                Log.Error("Failed to InitializeHealingModelFromItem: {0}", ex.Message);
            }
        }

        private void InitializeResearchingModelFromItem(InventoryItem item) {
            try {
                // Researching applies only to the building with the ReservedDataID.MaestersTower
                // ID.
                if (!BuildingDID.Equals(ReservedDataID.MaestersTower)) {
                    ResearchingModel = null;
                    return;
                }

                if (bindingsCollection == null) {
                    bindingsCollection = new BindingsCollection(this);
                }
                if (ResearchingModel == null) {
                    ResearchingModel = new BuildingResearchingModel(this);
                }
                // One-way binding from the global ResearchModel's IsResearching, mirroring the
                // healing setup above.
                var binding = Binding.Create(ServiceProvider.Current.GetRequiredService<ResearchModel>(), "IsResearching", BindingMode.OneWay);
                bindingsCollection.SetBinding(IsResearchingProperty, binding);
            } catch (Exception ex) {
                Log.Error("Failed to InitializeResearchingModelFromItem: {0}", ex.Message);
            }
        }

        public bool IsEmpty {
            // Empty means no building type, as for Empty and after Reset.
            get { return BuildingDID.Equals(DataID.Invalid); }
        }

        public bool IsNotEmpty {
            get { return !IsEmpty; }
        }

        public bool UpgradeSoftMet { get { return upgradeSoftMet; } set { SetProperty(ref upgradeSoftMet, value, "UpgradeSoftMet"); } }
        
        private bool upgradeSoftMet = false;

        public bool UpgradeHardMet { get { return upgradeHardMet; } set { SetProperty(ref upgradeHardMet, value, "UpgradeHardMet"); } }
        
        private bool upgradeHardMet = false;
        
        public void SetUpgradeRequirementsMet() {
            // Hard means building prerequisites are met, and soft means the upgrade costs are
            // affordable. Both are false for empty, upgrading or non-upgradeable buildings.
            if (IsEmpty || IsUpgrading || !BuildingStaticData.IsUpgradeable) {
                UpgradeHardMet = false;
                UpgradeSoftMet = false;
                return;
            }

            // Each inner list is indexed by the current level and gives the requirement for the
            // next upgrade. At level 2, entry 2 might demand another building at TargetLevel 3. If
            // the highest such building is level 2 or absent, both flags become false.
            for (int l = 0; l < BuildingStaticData.BuildingRequirements.Count; l++) {
                List<BuildingRequirement> requirementsForNextLevel = BuildingStaticData.BuildingRequirements[l];
                if (Level >= 0 && requirementsForNextLevel.Count > Level && requirementsForNextLevel[Level] != null) {
                    BuildingModelEntry buildingRequired = ServiceProvider.Current.GetRequiredService<BuildingModel>().GetHighestLevelModelEntryForBuildingDID(requirementsForNextLevel[Level].Building);
                    if (buildingRequired == null || requirementsForNextLevel[Level].TargetLevel > buildingRequired.Level) {
                        UpgradeHardMet = false;
                        UpgradeSoftMet = false;
                        return;
                    }
                }
            }
            UpgradeHardMet = true;

            // Soft stays false after the first unaffordable cost, while hard is already true.
            var costs = BuildingStaticData.GetUpgradeCostsForLevel(Level + 1);
            foreach (var cost in costs) {
                DataID walletBag = GameShared.ReservedDataID.WalletBag;
                // Costs whose item lives in the wallet bag are checked against currencies. All
                // others are checked against items.
                if (walletBag.Equals((StaticDataProvider.Get<ItemTable>().Get((long)cost.Item).DefaultBag))) {
                    if (!ServiceProvider.Current.GetRequiredService<CurrencyModel>().CanAfford(cost)) {
                        UpgradeSoftMet = false;
                        return;
                    }
                }
                else {
                    if (!ServiceProvider.Current.GetRequiredService<ItemModel>().CanAfford(cost)) {
                        UpgradeSoftMet = false;
                        return;
                    }

                }
            }

            UpgradeSoftMet = true;
        }

        //FinishUpgradeNowCommand
        private ICommand finishUpgradeNowCommand;
        /// <summary>
        /// Opens a gold-spend confirmation. Confirming runs ConfirmedFinishUpgradeNowCommand, which
        /// pays with gold and clears the selection.
        /// </summary>
        public ICommand FinishUpgradeNowCommand {
            get {
                if(null == finishUpgradeNowCommand) {
                    finishUpgradeNowCommand = new RelayCommand(arg => {
                        OpenConfirmBuildNow();
                    });
                }
                return finishUpgradeNowCommand;
            }
        }

        private void OpenConfirmBuildNow() {
            string title = LocalizationService.Current.Get(BuildingStaticData.Name, true);
            // The localized question is formatted with the current FinishNowCost.
            string questionText = string.Format(LocalizationService.Current.Get("GOLDSPEND_BUILDTHIS", true), FinishNowCost);

            DialogUtils.ConfirmGoldSpendDialog(title, questionText, ConfirmedFinishUpgradeNowCommand, null);
        }

        
        //ConfirmedFinishUpgradeNowCommand
        private ICommand confirmedFinishUpgradeNowCommand;
        public ICommand ConfirmedFinishUpgradeNowCommand {
            get {
                if (null == confirmedFinishUpgradeNowCommand) {
                    confirmedFinishUpgradeNowCommand = new PromiseCommand( (arg) => FinishNowDeferred(false, true) );
                }
                return confirmedFinishUpgradeNowCommand;
            }
        }

        private ICommand finishUpgradeNowFreeCommand;
        /// <summary>
        /// Free variant: FinishNowDeferred(true) skips the gold check. The selection is still
        /// cleared through the default argument.
        /// </summary>
        public ICommand FinishUpgradeFreeNowCommand {
            get {
                if (null == finishUpgradeNowFreeCommand) {
                    finishUpgradeNowFreeCommand = new PromiseCommand((arg) => FinishNowDeferred(true) );
                }
                return finishUpgradeNowFreeCommand;
            }
        }

        /// <summary>
        /// Starts at 10 gold until a caller sets it.
        /// </summary>
        private long finishNowCost = 10;
        public long FinishNowCost {
            get { return finishNowCost; }
            set { SetProperty(ref finishNowCost, value, "FinishNowCost"); }
        }
        
        /// <summary>
        /// Returns null, without any request, when a paid finish is unaffordable. Otherwise it
        /// cancels pending notifications, sends the finish request and clears the selection at
        /// once.
        /// </summary>
        public IPromise FinishNowDeferred(bool free, bool clearSelection = true) {
            //check enough gold if we're not free to share
            if (!free && !PurchaseUtils.CanAffordCurrency(ReservedDataID.CurrencyGold, FinishNowCost)) {
                return null;
            }

            var service = ServiceProvider.Current.GetRequiredService<BuildingService>();
            var taskScheduler = ServiceProvider.Current.GetRequiredService<IUnityTaskScheduler>();
            // Placeholder event so FinalizeTimerRushedEvent always gets a value if preparation
            // throws.
            TimerRushed analyticEvent = new TimerRushed(string.Empty, string.Empty, string.Empty, 0, 0, 0, 0, 0, 0);

            try {
                // Reads ProductionModel, so this expects an upgrade in progress. Any exception is
                // only logged.
                analyticEvent = AnalyticEventUtils.PrepareTimerRushedEvent(IID.ToString(), BuildingDID.Name, productionType, FinishNowCost, (long)ProductionModel.SecondsRemaining, Level + 1, ProductionModel.StartTimeUtc);
            } catch (Exception ex) {
                Log.Error("Failed to Create analytic event: {0}", ex.Message);
            }
            // The local build-complete notification is cancelled before the server answers.
            CancelBuildCompleteNotification();

            var promise = service.FinishDeferred (IID, FinishNowCost)
                .Then (taskScheduler, (InventoryResponse inventoryResponse) => {
                    try {
                        AnalyticEventUtils.FinalizeTimerRushedEvent(analyticEvent);
                    } catch (Exception ex) {
                        Log.Error("Failed to Send Analytic Event: {0}", ex.Message);
                    }

                    if (PushNotifications.NotificationService.Current.IsSupported) {
                        try {
                            var notifications = PushNotifications.NotificationService.Current.LocalCoordinator.GetNotificationsOfType<BuildingCompletePushNotification>();
                            foreach (var n in notifications) {
                                if (n.BuildingIID == IID) {
                                    PushNotifications.NotificationService.Current.LocalCoordinator.Cancel(n);
                                    break;
                                }
                            }

                        } catch (Exception ex) {
                            Log.Error("Failed to cancel notification: {0}", ex);
                        }
                    }

                    InventoryCache inventoryCache = ServiceProvider.Current.GetRequiredService<InventoryCache>();
                    inventoryCache.UpdateInventory(inventoryResponse);
                } ).Catch (delegate (Exception ex) {
                    // Failures are logged with the IID and cost, then passed to the common error
                    // handler.
                    Log.Error ("Failed to finish building id [{0}] with [{1}] gold! {2}", IID, FinishNowCost, ex);
                    CommonErrorHandler.Handle (ex);
                });

            // The selection is cleared immediately and does not wait for the request to finish.
            if (clearSelection) {
                ServiceProvider.Current.GetRequiredService<BuildingSelectionService>().ClearSelection();
            }

            return promise;
        }

        private void CancelBuildCompleteNotification() {
            // Cancels the first pending build-complete notification for this IID. Unsupported
            // platforms are skipped, and errors are logged.
            try {
                if (!PushNotifications.NotificationService.Current.IsSupported) {
                    return;
                }

                IEnumerable<BuildingCompletePushNotification> notifications = PushNotifications.NotificationService.Current.LocalCoordinator.GetNotificationsOfType<BuildingCompletePushNotification>();
                foreach (var n in notifications) {
                    if (n.BuildingIID == IID) {
                        PushNotifications.NotificationService.Current.LocalCoordinator.Cancel(n);
                        break;
                    }
                }
            } catch (Exception ex) {
                Log.Error("Error attempting to cancel build complete notification: {0}", ex);
            }
        }

        #region Particles and SFX
        public void CreateParticles(string assetName) {
            AssetBundleUtils.FetchAssetDeferred<GameObject>(assetName).Then(delegate (GameObject go) {
                // The effect is parented to GameObject with worldPositionStays false, so it takes
                // the building's local space. GameObject must be set when the fetch completes.
                UnityEngine.Object.Instantiate(go, GameObject.transform, false);
            });
        }

        private void PlayUpgradeSFX() {
            var service = ServiceProvider.Current.GetService<AudioService>();

            // Plays the building's "Complete" sound. Failures are logged rather than rethrown.
            service.PlayAssociatedSoundDeferred(BuildingDID, "Complete",false, 0.2f).Catch(exception => {
                LogManager.GetLogger<BuildingModelEntry>().Error("{0}", exception);
            });
        }

        #endregion

        #endregion
	}
}
