/*
 * Lets the player choose how many of each troop to send on a march, gathering trip or rally. It
 * keeps the derived values in sync: total count, remaining room per row, resources carried, march
 * time and stamina cost. Rows are built from ArmyBag in tier order. Any change to a row's Quantity
 * flows through OnTroopDataChanged into the Update methods, which also refresh command states.
 * March copies the non-zero rows into the request's loadout and hands it to CreateMarchUtils, or
 * to a confirmation dialog for seat attacks.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using GameClient.Map;
using GameShared;
using GameShared.Combat;
using GameShared.Map;
using MarchServiceClient;
using Turbine;
using Turbine.Collections;
using Turbine.ComponentModel;
using Turbine.Logging;
using Turbine.Threading.Deferrable;
using UnityEngine;
using UnityEngine.UI;

namespace GameClient
{
    public partial class ArmyBuilderPanelView : PanelView, IInitializable
    {
        private readonly string MarchImage = "key_march.png";
        private readonly string GatherImage = "key_resource.png";
        private PropertyModelEntry drivenTroopLoadProperty;
        /// <summary>
        /// Copy of the driven troop-load bonus, refreshed on every change of that property and
        /// added to 1 in GetCapacityBuff.
        /// </summary>
        private double cachedTroopLoadProperty;
        [SerializeField] private ScrollRect scrollView;
        private ArmyModelEntry armyBag;
        private string spriteName;
        private bool isCreateMarch = true;
        private bool isCreateRally;
        private bool isJoinRally;
        private bool showGatherUI;
        private int resourceAmountCanCarry;
        /// <summary>
        /// Set by OnEnable after its own auto-selection, so the next ClearAndRebuildData re-runs
        /// selection once. AutoSelectTroops clears it again.
        /// </summary>
        private bool shouldAutoSelect;
        private int rallyPrepTime;
        public CreateMarchRequest marchRequest;
        private MapSelectionData selectionData;
        private string timeToMarch;
        private long staminaCost;
        /// <summary>
        /// One row per troop DID, ordered from highest to lowest tier by UpdateTroopEntry.
        /// </summary>
        private NotifyList<ArmyBuilderTroopData> troopList = new NotifyList<ArmyBuilderTroopData>();
        private int quantityTotal;
        private int maxQuantityTotal;
        /// <summary>
        /// Multiplies the quantity-weighted average troop speed to give the speed modifier passed
        /// to GetMarchTime.
        /// </summary>
        private const double troopSpeedScalar = 0.1;
        private string quickSelectText;
        private ICommand quickSelectCommand;
        private ICommand addStaminaCommand;
        private ICommand seatDialogCommand;
        private ICommand marchCommand;

        public void Initialize(object arg, object panelType)
        {
            var initData = (ArmyBuilderInitializationData)arg;
            // MarchRequest must be set before SelectionData, because the SelectionData setter
            // computes the stamina cost from the request's march type.
            MarchRequest = initData.MarchRequest;
            SelectionData = initData.SelectionData;
            // Until troops are chosen the march time uses a speed modifier of 1;
            // UpdateLoadoutMarchSpeedMod replaces it later.
            TimeToMarch = CreateMarchUtils.Instance.GetMarchTime(SelectionData, MarchRequest.marchType, 1);

            // Any update to the army group rebuilds the rows. OnDestroy removes this listener.
            ServiceProvider.Current.GetRequiredService<ArmyModel>().AddArmyGroupUpdatedListener(ArmyModel.ArmyGroup.Army, ClearAndRebuildData);
        }
        
        public class ArmyBuilderInitializationData
        {
            public ArmyBuilderInitializationData(CreateMarchRequest mr, MapSelectionData ms)
            {
                SelectionData = new MapSelectionData(ms);
                MarchRequest = mr;
            }

            public MapSelectionData SelectionData { get; set; }

            public CreateMarchRequest MarchRequest { get; set; }
        }
        
        public ArmyModelEntry ArmyBag
        {
            get { return armyBag; }
            // onArmyBagChange is the change callback: it moves the BagChanged subscription from
            // the old bag to the new one and refreshes the rows.
            set { SetProperty(ref armyBag, value, nameof(ArmyBag), onArmyBagChange); }
        }

        public string SpriteName
        {
            get { return spriteName; }
            set { SetProperty(ref spriteName, value, nameof(SpriteName)); }
        }

        public bool IsCreateMarch
        {
            get { return isCreateMarch; }
            set { SetProperty(ref isCreateMarch, value, nameof(IsCreateMarch)); }
        }

        public bool IsCreateRally
        {
            get { return isCreateRally; }
            set
            {
                SetProperty(ref isCreateRally, value, nameof(IsCreateRally));
                // Only a true value forces IsCreateMarch off. The MarchRequest setter assigns
                // IsCreateMarch itself afterwards.
                if (IsCreateRally)
                {
                    IsCreateMarch = false;
                }
            }
        }

        public bool IsJoinRally
        {
            get { return isJoinRally; }
            set
            {
                SetProperty(ref isJoinRally, value, nameof(IsJoinRally));
                if (IsJoinRally)
                {
                    IsCreateMarch = false;
                }
            }
        }

        public bool ShowGatherUI
        {
            get { return showGatherUI; }
            set
            {
                SetProperty(ref showGatherUI, value, nameof(ShowGatherUI));
                // The header sprite follows the mode: the resource image for gathering, the march
                // image otherwise.
                SpriteName = ShowGatherUI ? GatherImage : MarchImage;
            }
        }

        public int ResourceAmountCanCarry
        {
            get { return resourceAmountCanCarry; }
            set { SetProperty(ref resourceAmountCanCarry, value, nameof(ResourceAmountCanCarry)); }
        }
        
        public int RallyPrepTime
        {
            get { return rallyPrepTime; }
            set { SetProperty(ref rallyPrepTime, value, nameof(RallyPrepTime)); }
        }

        /// <summary>
        /// March Request data
        /// </summary>
        public CreateMarchRequest MarchRequest
        {
            get { return marchRequest; }
            set
            {
                SetProperty(ref marchRequest, value, nameof(MarchRequest));
                if (MarchRequest is CreateRallyRequest)
                {
                    // The rally's wait time is copied only for rally creation; for other requests
                    // RallyPrepTime keeps its previous value.
                    RallyPrepTime = ((CreateRallyRequest)MarchRequest).waitTime;
                }
                // Changing the maximum runs OnMaxQuantityTotalChange, which recomputes the totals
                // and every row's remaining room.
                MaxQuantityTotal = CreateMarchUtils.Instance.GetMaxMarchSize(marchRequest.marchType);
                ShowGatherUI = MarchRequest.marchType == "gathering";
                // The flags come from the request's type. A CreateRallyRequest yields
                // IsCreateRally true, IsJoinRally false and IsCreateMarch false; a plain request
                // leaves only IsCreateMarch true.
                IsCreateRally = MarchRequest is CreateRallyRequest;
                IsJoinRally = MarchRequest is JoinRallyRequest;
                IsCreateMarch = !IsCreateRally && !IsJoinRally;
            }
        }

        protected void OnEnable()
        {
            // Rows whose troop count has dropped to 0 are removed before anything is selected.
            ClearEmpty();
            if (marchRequest == null)
            {
                return;
            }

            // Existing selections are zeroed first, so auto-selection starts from an empty march.
            DeselectTroops();
            AutoSelectTroops();
            Invoke("SetScrollToDefault", 0);

            // Setting this after AutoSelectTroops, which clears it, makes the next rebuild
            // reselect troops.
            shouldAutoSelect = true;
        }

        protected void Start()
        {
            drivenTroopLoadProperty = ServiceProvider.Current.GetRequiredService<PropertyModel>().GetPropertyModelEntry(ReservedDataID.Driven_TroopLoad);
            // Each change of the troop-load property refreshes the cached bonus used for carry
            // capacity.
            drivenTroopLoadProperty.PropertyChanged += UpdateTroopLoadProperty;
            UpdateCachedPropertyValues();
            
            ClearAndRebuildData();
            
            GameModeManager.Current.GameModeTransitionComplete += Current_GameModeTransitionComplete;
        }

        private void UpdateTroopLoadProperty(object sender, PropertyChangedEventArgs e)
        {
            UpdateCachedPropertyValues();
        }

        private void UpdateCachedPropertyValues()
        {
            cachedTroopLoadProperty = drivenTroopLoadProperty.PropertyValue;
        }

        private void ClearEmpty()
        {
            if (troopList != null)
            {
                // Walks backwards so that removing an entry does not shift entries not yet
                // checked.
                for (int i = troopList.Count - 1; i >= 0; i--)
                {
                    if (troopList[i].TroopEntry.Count == 0)
                    {
                        troopList.Remove(troopList[i]);
                    }
                }
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Any exception during teardown is caught and ignored, so OnDestroy itself never
            // throws.
            try
            {
                if (troopList != null)
                {
                    for (int i = 0; i < troopList.Count; i++)
                    {
                        troopList[i].PropertyChanged -= OnTroopDataChanged;
                    }

                    troopList.Clear();
                }

                // Clearing ArmyBag runs onArmyBagChange, which detaches BagChanged from the old
                // bag.
                ArmyBag = null;

                GameModeManager.Current.GameModeTransitionComplete -= Current_GameModeTransitionComplete;
                drivenTroopLoadProperty.PropertyChanged -= UpdateTroopLoadProperty;
                ServiceProvider.Current.GetRequiredService<ArmyModel>().RemoveArmyGroupUpdatedListener(ArmyModel.ArmyGroup.Army, ClearAndRebuildData);
            }
            catch
            {
            }
        }

        private void onArmyBagChange(ArmyModelEntry oldBag, ArmyModelEntry newBag)
        {
            if (oldBag != null)
            {
                oldBag.PropertyChanged -= BagChanged;
            }

            if (newBag != null)
            {
                newBag.PropertyChanged += BagChanged;
            }

            // Adds rows for troops in the new bag and updates the entries of existing rows. Rows
            // are not removed here.
            RefreshList();
        }

        private void Current_GameModeTransitionComplete(object sender, System.EventArgs e)
        {
            //to account for graph updating number of troops
            if (GameModeManager.Current.CurrentMode == eGameMode.CombatMap)
            {
                ClearAndRebuildData();
            }
        }

        private void ClearAndRebuildData()
        {
            // After clearing, UpdateTroopEntry recreates every row with Quantity 0 in tier order.
            // AutoReselectTroops then fills them if a reselection is pending.
            troopList.Clear();
            RefreshList();
            UpdateQuantityTotal();
            UpdateCarryingCapacity();
            UpdateLoadoutMarchSpeedMod();
            AutoReselectTroops();
        }

        private void BagChanged(object sender, PropertyChangedEventArgs e)
        {
            RefreshList();
            UpdateQuantityTotal();
            UpdateCarryingCapacity();
            UpdateLoadoutMarchSpeedMod();
        }

        private void OnTroopDataChanged(object sender, PropertyChangedEventArgs e)
        {
            // UpdateQuantityTotal writes MaxAvailable on every row. Reacting to that change would
            // call UpdateQuantityTotal again for each row.
            if (e.PropertyName == "MaxAvailable")
            {
                return;
            }

            UpdateQuantityTotal();
            UpdateCarryingCapacity();
            UpdateLoadoutMarchSpeedMod();
            // The march and seat commands are re-evaluated because CanMarch depends on the new
            // total.
            marchCommand.SafeUpdate();
            SeatDialogCommand.SafeUpdate();
        }

        /// <summary>
        /// Selection information for this march
        /// </summary>
        public MapSelectionData SelectionData
        {
            get { return selectionData; }
            private set
            {
                SetProperty(ref selectionData, value, nameof(SelectionData));
                // The stamina cost is recomputed for each new selection, since it depends on the
                // selected node's level.
                StaminaCost = GetStaminaCostForNode();
            }
        }

        public string TimeToMarch
        {
            get { return timeToMarch; }
            set { SetProperty(ref timeToMarch, value, nameof(TimeToMarch)); }
        }

        public long StaminaCost
        {
            get { return staminaCost; }
            set { SetProperty(ref staminaCost, value, nameof(StaminaCost)); }
        }

        private long GetStaminaCostForNode()
        {
            MarchTypeData marchTypeData = StaticDataProvider.Get<MarchTypeTable>().GetDataForMarchType(marchRequest.marchType);
            // A missing progression means this march type costs no stamina.
            if (StaticDataProvider.Get<ProgressionTable>().Get(marchTypeData.StaminaCostProgression) == null)
            {
                return 0L;
            }

            if (SelectionData == null || SelectionData.SelectedMapNode == null)
            {
                // With no selected node, or a node without a level, the cost is the progression
                // value at index 1.
                return StaticDataProvider.Get<ProgressionTable>().Get(marchTypeData.StaminaCostProgression).GetValue<long>(1);
            }
            else
            {
                LeveledMapNode leveledNode = SelectionData.SelectedMapNode as LeveledMapNode;
                if (leveledNode == null)
                {
                    return StaticDataProvider.Get<ProgressionTable>().Get(marchTypeData.StaminaCostProgression).GetValue<long>(1);
                }

                //The parameterized value for stamina costs is the level of the building/node - 1 because levels start at one and progressions start at 0.
                return StaticDataProvider.Get<ProgressionTable>().Get(marchTypeData.StaminaCostProgression).GetValue<long>(leveledNode.Level - 1);
            }
        }

        public NotifyList<ArmyBuilderTroopData> TroopList
        {
            get { return troopList; }
            set
            {
                int troopListCount = TroopList.Count;
                SetProperty(ref troopList, value, nameof(TroopList));

                // Only a longer list triggers a rebuild; an equal or shorter replacement is kept
                // as assigned.
                if (TroopList.Count > troopListCount)
                {
                    ClearAndRebuildData();
                }
            }
        }

        /// <summary>
        /// The amount of troops that are currently set to go on the march.
        /// </summary>
        public int QuantityTotal
        {
            get { return quantityTotal; }
            set
            {
                SetProperty(ref quantityTotal, value, nameof(QuantityTotal));
                // Both commands check CanMarch, which reads quantityTotal, so they are refreshed
                // on every change of the total.
                MarchCommand.SafeUpdate();
                SeatDialogCommand.SafeUpdate();
            }
        }

        /// <summary>
        /// The amount of troops that can go on the march.
        /// </summary>
        public int MaxQuantityTotal
        {
            get { return maxQuantityTotal; }
            set { SetProperty(ref maxQuantityTotal, value, nameof(MaxQuantityTotal), OnMaxQuantityTotalChange); }
        }

        public string QuickSelectText
        {
            get { return quickSelectText; }
            set { SetProperty(ref quickSelectText, value, nameof(QuickSelectText)); }
        }

        /// <summary>
        /// Updates the max available troop value for each troop when march capacity amount changes
        /// </summary>
        private void OnMaxQuantityTotalChange(int oldValue, int newValue)
        {
            UpdateQuantityTotal();
            UpdateCarryingCapacity();
            UpdateLoadoutMarchSpeedMod();
        }

        /// <summary>
        /// Updates quantity for whole army and MaxAvailables for each troop.
        /// </summary>
        private void UpdateQuantityTotal()
        {
            int quantityCheck = 0;
            for (int i = 0; i < troopList.Count; ++i)
            {
                quantityCheck += troopList[i].Quantity;
            }

            QuantityTotal = quantityCheck;

            for (int i = 0; i < troopList.Count; ++i)
            {
                // Every row gets the same remaining room, not a per-troop cap. With a maximum of
                // 1000 and 700 selected, each row's MaxAvailable is 300.
                troopList[i].MaxAvailable = maxQuantityTotal - quantityTotal;
            }
        }

        private void UpdateCarryingCapacity()
        {
            // Carry capacity is computed only for nodes listed in the resources client table.
            // Otherwise ResourceAmountCanCarry keeps its last value.
            if (SelectionData == null ||
                SelectionData.SelectedMapNode == null ||
                StaticDataProvider.Get<ResourcesClientDataTable>().Get(SelectionData.SelectedMapNode.TypeID) == null)
            {
                return;
            }

            IMapObject mapObject = SelectionData.SelectedMapNode;

            double troopCapacity = GetTroopCarryingCapacity() * GetCapacityBuff();
            ResourceSharedData resourceData = StaticDataProvider.Get<ResourcesSharedDataTable>().Get(mapObject.TypeID);
            long resourceWeight = resourceData.GetResourceWeight();

            // Example: 50 troops with Load 10 and a load bonus of 0.2 give 600. With a resource
            // weight of 4 that is 150 units, then capped by the node's quantity, so a node holding
            // 120 yields 120.
            int carryingCapacity = (int)Math.Floor(troopCapacity / resourceWeight);
            IQuantifiedMapNode quantifiedNode = mapObject as IQuantifiedMapNode;
            ResourceAmountCanCarry = Mathf.Min(carryingCapacity, (int)quantifiedNode.Quantity);
        }

        /// <summary>
        /// Gets a percentage to boost the troop carrying capacity by.
        /// </summary>
        private double GetCapacityBuff()
        {
            double buff = 1;

            // The bonus is additive on top of 1, so a cached value of 0.25 gives a multiplier of
            // 1.25.
            buff += cachedTroopLoadProperty;

            return buff;
        }

        private float GetTroopCarryingCapacity()
        {
            float capacity = 0f;
            foreach (var troop in TroopList)
            {
                // Only TroopDef entries contribute load; rows with other static data add nothing.
                if (troop.TroopEntry.TroopStaticData is TroopDef)
                {
                    capacity += ((TroopDef)troop.TroopEntry.TroopStaticData).Load * troop.Quantity;
                }
            }

            return capacity;
        }

        private void UpdateLoadoutMarchSpeedMod()
        {
            if (SelectionData == null)
            {
                return;
            }

            double totalSpeed = 0;
            double troopAmount = 0;

            foreach (var troop in TroopList)
            {
                if (troop.TroopEntry.TroopStaticData is TroopDef)
                {
                    troopAmount += troop.Quantity;
                    totalSpeed += ((TroopDef)troop.TroopEntry.TroopStaticData).Speed * troop.Quantity;
                }
            }

            double speedMod = 1;

            if (troopAmount > 0)
            {
                // Quantity-weighted average speed scaled by 0.1. Ten troops at speed 20 and thirty
                // at speed 10 give 500 / 40 = 12.5, so the modifier is 1.25. With no troops it
                // stays 1.
                speedMod = totalSpeed * troopSpeedScalar / troopAmount;
            }

            TimeToMarch = CreateMarchUtils.Instance.GetMarchTime(SelectionData, MarchRequest.marchType, speedMod);
        }

        private void RefreshList()
        {
            if (ArmyBag != null)
            {
                UpdateTroopEntries(ArmyBag.InfantryList);
                UpdateTroopEntries(ArmyBag.RangedList);
                UpdateTroopEntries(ArmyBag.MountedList);
                UpdateTroopEntries(ArmyBag.SiegeList);

                //Placed here because of the remake of the list every time, need to reset the scroll position after.
                Invoke("SetScrollToDefault", 0);
            }
        }

        private void UpdateTroopEntries(List<TroopEntry> troopEntries)
        {
            if (troopEntries != null)
            {
                for (int i = 0; i < troopEntries.Count; i++)
                {
                    UpdateTroopEntry(troopEntries[i]);
                }
            }
        }

        private void UpdateTroopEntry(TroopEntry entry)
        {
            // Rows are matched by the troop's DID, so each troop type gets a single row.
            ArmyBuilderTroopData troopData = GetDataForTroop(entry.TroopStaticData.DID);

            if (troopData == null)
            {
                troopData = new ArmyBuilderTroopData();
                troopData.TroopEntry = entry;
                troopData.Quantity = 0;
                troopData.PropertyChanged += OnTroopDataChanged;

                bool itemInserted = false;
                for (int i = 0; i < troopList.Count; ++i)
                {
                    // The row is inserted before the first row with a lower tier. Rows of equal
                    // tier keep their arrival order, and the lowest tiers end up last.
                    if (troopData.TroopEntry.TroopStaticData.Tier > troopList[i].TroopEntry.TroopStaticData.Tier)
                    {
                        troopList.Insert(i, troopData);
                        itemInserted = true;
                        break;
                    }
                }

                if (!itemInserted)
                {
                    troopList.Add(troopData);
                }
            }
            else
            {
                // An existing row receives the fresh entry, and its setter trims Quantity if the
                // new count is smaller.
                troopData.TroopEntry = entry;
            }
        }

        private ArmyBuilderTroopData GetDataForTroop(DataID id)
        {
            for (int i = 0; i < troopList.Count; ++i)
            {
                if (troopList[i].TroopEntry.TroopStaticData.DID.Equals(id))
                {
                    return troopList[i];
                }
            }

            return null;
        }

        public ICommand QuickSelectCommand
        {
            get
            {
                if (quickSelectCommand == null)
                {
                    // Each command is created on first access and then reused.
                    quickSelectCommand = new RelayCommand(arg =>
                    {
                        QuickSelect();
                    });
                }

                return quickSelectCommand;
            }
        }

        public ICommand AddStaminaCommand
        {
            get
            {
                if (addStaminaCommand == null)
                {
                    addStaminaCommand = new RelayCommand(arg =>
                    {
                        AddStamina();
                    });
                }

                return addStaminaCommand;
            }
        }

        public ICommand SeatDialogCommand
        {
            get
            {
                if (seatDialogCommand == null)
                {
                    // Enabled under the same CanMarch check as MarchCommand.
                    seatDialogCommand = new RelayCommand(arg =>
                    {
                        CreateSeatDialog();
                    }, arg => CanMarch());
                }

                return seatDialogCommand;
            }
        }

        public void QuickSelect()
        {
            // Acts as a toggle: any selection is cleared, and an empty selection is filled
            // automatically.
            if (quantityTotal > 0)
            {
                DeselectTroops();
            }
            else
            {
                AutoSelectTroops();
            }
        }

        private void DeselectTroops()
        {
            //Set all of the quantities to 0, otherwise not done when spot is higher up in the sorted list.
            for (int i = 0; i < troopList.Count; ++i)
            {
                troopList[i].Quantity = 0;
            }
        }

        private void SetScrollToDefault()
        {
            // Gathering starts scrolled to the bottom, where the lowest-tier rows that
            // AutoSelectGatherTroops fills first are placed. Other march types start at the top.
            if (marchRequest.marchType == "gathering")
            {
                scrollView.verticalNormalizedPosition = 0;
            }
            else
            {
                scrollView.verticalNormalizedPosition = 1;
            }
        }

        private void AutoReselectTroops()
        {
            if (shouldAutoSelect == false)
            {
                return;
            }
            DeselectTroops();
            // Selection is deferred through Invoke after zeroing, instead of running inside the
            // rebuild.
            Invoke("AutoSelectTroops", 0);
        }

        private void AutoSelectTroops()
        {
            if (marchRequest.marchType == "gathering")
            {
                AutoSelectGatherTroops();
            }
            else
            {
                AutoSelectCombatTroops();
            }
            // Clearing the flag stops later rebuilds from reselecting until OnEnable sets it
            // again.
            shouldAutoSelect = false;
        }

        /// <summary>
        /// Auto selects troops based on the amount of resources
        /// </summary>
        private void AutoSelectGatherTroops()
        {
            if (SelectionData == null ||
                SelectionData.SelectedMapNode == null ||
                StaticDataProvider.Get<ResourcesClientDataTable>().Get(SelectionData.SelectedMapNode.TypeID) == null)
            {
                return;
            }

            IMapObject mapObject = SelectionData.SelectedMapNode;
            IQuantifiedMapNode quantifiedNode = mapObject as IQuantifiedMapNode;
            ResourceSharedData resourceData = StaticDataProvider.Get<ResourcesSharedDataTable>().Get(mapObject.TypeID);
            long resourceWeight = resourceData.GetResourceWeight();
            // Total weight on the node, not a unit count, while ResourceAmountCanCarry is in
            // units; the carried units are converted to weight before comparing.
            long resourceAvailableWeight = quantifiedNode.Quantity * resourceWeight;

            // Walks from the end, so the lowest-tier rows are filled first. Each Quantity
            // assignment raises PropertyChanged, and OnTroopDataChanged refreshes quantityTotal
            // and ResourceAmountCanCarry before the next check.
            for (int i = troopList.Count - 1; i >= 0; --i)
            {
                if (quantityTotal == maxQuantityTotal || ResourceAmountCanCarry * resourceWeight >= resourceAvailableWeight)
                {
                    break;
                }

                int troopsAvailableToSend = 0;
                // A row may send its full count only if that stays below the maximum; otherwise it
                // gets exactly the remaining room.
                if (quantityTotal + troopList[i].TroopEntry.Count < maxQuantityTotal)
                {
                    troopsAvailableToSend = troopList[i].TroopEntry.Count;
                }
                else
                {
                    troopsAvailableToSend = maxQuantityTotal - quantityTotal;
                }

                // A zero result means the march is already full, so the row is skipped.
                if (troopsAvailableToSend <= 0)
                {
                    continue;
                }
                
                long remainderAmount = resourceAvailableWeight - ResourceAmountCanCarry * resourceWeight;
                TroopDef troopData = (TroopDef)troopList[i].TroopEntry.TroopStaticData;
                // Example: a resource weight of 2 and 100 units on the node give a weight of 200.
                // With nothing carried yet and Load 30, 200 / 30 rounds up to 7 troops.
                int troopsNeeded = (int)Mathf.Ceil(remainderAmount / (float)troopData.Load);
                
                if(troopsNeeded < troopsAvailableToSend)
                {
                    troopList[i].Quantity = troopsNeeded;
                }
                else
                {
                    troopList[i].Quantity = troopsAvailableToSend;
                }
            }
        }

        /// <summary>
        /// Auto selects troops in order that most of them are selected until the march troop max amount is reached.
        /// </summary>
        private void AutoSelectCombatTroops()
        {
            // Fills rows from highest tier down; each row takes its full count until the remaining
            // room is smaller, then takes exactly the remainder. For example, a maximum of 1000
            // with rows of 600 and 700 gives 600 and 400. This relies on quantityTotal being
            // refreshed by OnTroopDataChanged after each assignment.
            for (int i = 0; i < troopList.Count; ++i)
            {
                if (quantityTotal == maxQuantityTotal)
                {
                    break;
                }

                if (quantityTotal + troopList[i].TroopEntry.Count < maxQuantityTotal)
                {
                    troopList[i].Quantity = troopList[i].TroopEntry.Count;
                }
                else
                {
                    troopList[i].Quantity = maxQuantityTotal - quantityTotal;
                }
            }
        }

        /// <summary>
        /// Opens the stamina purchase dialog.
        /// </summary>
        public void AddStamina()
        {
            PanelOptions panelOptions = new PanelOptions();
            panelOptions.panelType = PanelType.StaminaBuyDialog;
            PanelViewService.Current.PanelViewQueue.EnqueuePanel(panelOptions);
        }

        public ICommand MarchCommand
        {
            get
            {
                if (marchCommand == null)
                {
                    marchCommand = new RelayCommand(arg =>
                    {
                        March();
                    }, arg => CanMarch());
                }

                return marchCommand;
            }
        }

        /// <summary>
        /// Sends units on the march
        /// </summary>
        public void March()
        {
            if (!CanMarch()) return;

            // When stamina is short, the purchase dialog opens instead of sending the march.
            if (StaminaCost > StaminaModel.Current.Stamina)
            {
                AddStamina();
                return;
            }

            // The loadout is written into the request before either path uses it.
            UpdateMarchRequest();
            if (marchRequest.marchType == "sop-attack")
            {
                // A seat attack is not sent from here; the confirmation dialog receives the
                // request and selection instead.
                CreateSeatDialog();  // User must confirm march with seat attack warning.
            }
            else
            {
                CreateMarchUtils.Instance.CreateMarchOrRally(marchRequest, SelectionData);
                PlaySFX();
                // After sending, every panel is closed and the rows are rebuilt from the current
                // army bag.
                ServiceProvider.Current.GetRequiredService<PanelViewService>().PanelViewStack.ClearPanels();
                ClearAndRebuildData();
            }
        }

        /// <summary>
        /// Creates the seat dialog box
        /// </summary>
        public void CreateSeatDialog()
        {
            PanelOptions panelOptions = new PanelOptions();
            panelOptions.panelType = PanelType.ConquerSeatOfPowerDialog;
            var initData = new ArmyBuilderInitializationData(marchRequest, SelectionData);
            panelOptions.ModelInitArg = initData;
            ServiceProvider.Current.GetService<PanelViewService>().PanelViewQueue.EnqueuePanel(panelOptions);
        }

        /// <summary>
        /// Are we able to create the march with the current army set up.
        /// </summary>
        public bool CanMarch()
        {
            // Also sets the quick-select label to match what QuickSelect would do next: clear when
            // troops are selected, fill otherwise.
            if (quantityTotal > 0)
            {
                QuickSelectText = LocalizationService.Current.Get("QUICK_SELECT_NONE", true);
                return true;
            }
            QuickSelectText = LocalizationService.Current.Get("QUICK_SELECT_MAX", true);
            return false;
        }

        /// <summary>
        /// Using the association list, play the sfx for attacking
        /// </summary>
        private void PlaySFX()
        {
            DataID dataId = ServiceProvider.Current.GetRequiredService<PlayerModel>().MapMarker.DID;
            // Any playback failure is only logged.
            ServiceProvider.Current.GetService<AudioService>().PlayAssociatedSoundDeferred(dataId, "March", false, 0.2f)
                .Catch(exception =>
                {
                    LogManager.GetLogger<ArmyBuilderPanelView>().Error("{0}", exception);
                });
        }

        /// <summary>
        /// Puts the chosen troops into the march request.
        /// </summary>
        private void UpdateMarchRequest()
        {
            marchRequest.loadout = CreateMarchLoadout();
        }

        /// <summary>
        /// Converts all troops in scroll view to a version that can be transmitted over network
        /// </summary>
        /// <returns>A list of marching troop data</returns>
        private List<MarchingTroopData> CreateMarchLoadout()
        {
            List<MarchingTroopData> marchingTroops = new List<MarchingTroopData>();

            for (int i = 0; i < troopList.Count; ++i)
            {
                // Rows with zero quantity are left out of the loadout.
                if (troopList[i].Quantity > 0)
                {
                    marchingTroops.Add(new MarchingTroopData()
                    {
                        troopDef = troopList[i].TroopEntry.TroopStaticData.DID.ID,
                        quantity = troopList[i].Quantity
                    });
                }
            }

            return marchingTroops;
        }
    }
}
