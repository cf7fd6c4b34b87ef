/*
 * Backs the forge crafting screen as a MonoBehaviour data context bound through Bindings. OnEnable
 * takes the ForgeRecipeEntry from the Bindings data context and sets FocusRecipeData, which loads
 * the recipe's material slots, the equipment slot and the equipment list, and then binds the view
 * to this object instead. The player fills material slots one at a time through FocusSlot, then
 * optionally an equipment item. Each change recomputes HasMaterials and the quality odds, and
 * UpdateButtons re-evaluates whether the forge commands can run. Steel cost and forge time are
 * scaled by two property modifiers, and changes to those modifiers re-raise the dependent
 * properties.
 */
using UnityEngine;
using Turbine;
using Turbine.Unity;
using Turbine.Unity.Bindings;
using System;
using Turbine.ComponentModel;
using Turbine.Collections;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Tasks;
using System.Collections.Generic;
using GameClient;
using GameShared;
using Turbine.Logging;

using CraftingServiceClient;

    /// <summary>
    /// One selectable equipment item in the equipment picker. craftingManager must be set before
    /// SlotEquipmentCommand runs, which UpdateEquipmentAvailable does when it builds each entry.
    /// </summary>
    public class ForgeCraftingEquipmentLevelEntry : NotificationObject
    {
        public ForgeCraftingManager craftingManager;
        
        private EquipmentModelEntry equipmentEntry;
        public EquipmentModelEntry EquipmentEntry
        {
            get { return equipmentEntry; }
            set
            {
                SetProperty(ref equipmentEntry, value);
                // Quantity is read from the new entry right away, so the value must not be null.
                Quantity = (int)equipmentEntry.Quantity;
            }
        }
        
        
        private int quantity;
        public int Quantity
        {
            get { return quantity; }
            set { SetProperty(ref quantity, value); }
        }

        private ICommand slotEquipmentCommand;
        public ICommand SlotEquipmentCommand 
        {        
            get
            {
                if (slotEquipmentCommand == null)
                {
                    slotEquipmentCommand = new RelayCommand(arg => { SlotEquipment(); });
                }
                return slotEquipmentCommand;
            }
        }

		/// <summary>
		/// Forwards to the manager, which slots the item, recomputes odds and moves focus back to
		/// the first material slot.
		/// </summary>
		private void SlotEquipment()
		{
			craftingManager.SlotEquipment(EquipmentEntry);
		}
    }

	/// <summary>
	/// Holds the state of the single equipment slot. It starts locked until UpdateEquipmentSlot
	/// applies a recipe.
	/// </summary>
	public class ForgeCraftingEquipmentSlot : NotificationObject
	{		
        public ForgeCraftingEquipmentSlot() {
		}
		
		public void SlotEquipment(EquipmentModelEntry equipEntry)
        {
			// The entry is assigned before IsSlotted, so listeners reacting to IsSlotted already
			// see the new item.
			EquipmentEntry = equipEntry;
			IsSlotted = true;
        }

        private bool isLocked = true;
        public bool IsLocked
        {
            get { return isLocked; }
            set { SetProperty(ref isLocked, value); }
        }

        private EquipmentModelEntry equipmentEntry;
        public EquipmentModelEntry EquipmentEntry
        {
            get { return equipmentEntry; }
            set { SetProperty(ref equipmentEntry, value); }
        }

        private bool isSlotted = false;
        public bool IsSlotted
        {
            get { return isSlotted; }
            set { SetProperty(ref isSlotted, value); }
        }
	}
    
    public partial class ForgeCraftingManager : NotificationMonoBehaviour
    {				
		/// <summary>
		/// Both modifier entries come from PropertyModel in Awake and must exist before SteelNeeded
		/// or Time are read.
		/// </summary>
		private PropertyModelEntry forgingSpeedModifier;
		private PropertyModelEntry forgingSteelCostModifier;
        
		ForgeCraftingEquipmentSlot equipmentSlot = new ForgeCraftingEquipmentSlot();
        /// <summary>
        /// A value of -1 means no material slot is focused, which hides the material picker.
        /// </summary>
        int focusSlot = -1;
        Turbine.Collections.NotifyList<ForgeCraftingEquipmentLevelEntry> equipmentAvailable = new Turbine.Collections.NotifyList<ForgeCraftingEquipmentLevelEntry>();

		InventoryCache inventoryCache;
        
		double ForgingSpeedModifier
        {
            get { return forgingSpeedModifier.PropertyValue; }
        }
        
        private long instantCost = 0;
        public long InstantCost
        {
            get { return instantCost; }
            set { SetProperty(ref instantCost, value); }
        }

        private void OnForgingSpeedChange(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The Time getter scales by the speed modifier, so a modifier change alters Time
            // without its setter running.
            RaisePropertyChanged("Time");
        }
		
		private void OnForgingSteelCostChange(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            RaisePropertyChanged("SteelNeeded");
            RaisePropertyChanged("SteelCostIsMet");
        }
		
		double ForgingSteelCostModifier
        {
            get { return forgingSteelCostModifier.PropertyValue; }
        }
        
        private Recipe focusRecipeData;
        public Recipe FocusRecipeData
        {
            get { return focusRecipeData; }
            // ItemData has to be resolved first, because UpdateEquipmentAvailable reads its
            // RequiredCastleLevel. A recipe whose item is missing from ItemTable throws here.
            set {
                SetProperty(ref focusRecipeData, value);
                ItemData = StaticDataProvider.Get<ItemTable>().Get(FocusRecipeData.DID);
                
                if (ItemData == null)
                {
                    throw new System.Exception(string.Format("Unable to find item data for {0}", FocusRecipeData.DID));
                }
                
                // Base steel and time are stored before the slots are rebuilt. Their setters also
                // refresh steelQuantity and InstantCost.
                SteelNeeded = FocusRecipeData.SteelCost;
                Time = (int) FocusRecipeData.Time;
                // UpdateEquipmentSlot must run before UpdateEquipmentAvailable, since the list is
                // left empty when the slot is locked.
                UpdateMaterialSlots();
                UpdateEquipmentSlot();
                UpdateEquipmentAvailable();
            }
        }

        private Item itemData;
        public Item ItemData
        {
            get { return itemData; }
            set { SetProperty(ref itemData, value); }
        }

        private int steelCurrent;
        public int SteelCurrent
        {
            get { return steelCurrent; }
            set
            {
                SetProperty(ref steelCurrent, value);
                UpdateButtons();
            }
        }
        
        private long steelNeeded;
        public long SteelNeeded
        {
            get {
                // The stored base cost is divided by one plus the modifier, truncated and clamped
                // at zero. For example, a base of 100 with a modifier of 0.25 gives 100 / 1.25 =
                // 80.
                return Math.Max(0, (long)((1d / (1d + ForgingSteelCostModifier)) * steelNeeded));
            }
            set {
                SetProperty(ref steelNeeded, value);
                // steelQuantity is created in Awake, so FocusRecipeData must not be set before
                // Awake has run.
                steelQuantity.Quantity = SteelNeeded;
                RaisePropertyChanged("SteelCostIsMet");
            }
        }

        private ItemQuantity steelQuantity;
        public bool SteelCostIsMet
        {
            get { return ServiceProvider.Current.GetRequiredService<CurrencyModel>().CanAfford(steelQuantity); }
        }
		        
		private int time;
        public int Time
        {
            get {
                // Same scaling as steel. For example, a base of 3600 with a speed modifier of 0.5
                // gives 3600 / 1.5 = 2400.
                return Math.Max(0, (int)((1d / (1d + ForgingSpeedModifier)) * time));
            }
            set {
                SetProperty(ref time, value);
                // The gold price is computed from the modified Time at the moment the base time is
                // set.
                InstantCost = GoldConversionUtils.SecondsToGold(Time);
            }
        }

		private ForgeCraftingMaterialSlot[] materialSlots;
        public ForgeCraftingMaterialSlot[] MaterialSlots
        {
            get { return materialSlots; }
            set
            {
                
                // Entries are refreshed only when the array reference actually changes.
                if (SetProperty(ref materialSlots, value))
                {
                    UpdateFocusMateriaLevelEntries();
                }
            }
        }   
		
		/// <summary>
		/// Counts the unlocked material slots. It is recomputed by UpdateMaterialSlots and used by
		/// SlotFocusMaterial to wrap the focus.
		/// </summary>
		private int numberOfMaterialSlots = 0;
        
        public ForgeCraftingEquipmentSlot EquipmentSlot
        {
            get { return equipmentSlot; }
            set { SetProperty(ref equipmentSlot, value); }
        }

        private bool showFocusMaterials = false;
        public bool ShowFocusMaterials
        {
            get { return showFocusMaterials; }
            set { SetProperty(ref showFocusMaterials, value); }
        }

        private bool showFocusEquipment = false;
        public bool ShowFocusEquipment
        {
            get { return showFocusEquipment; }
            set
            {
                SetProperty(ref showFocusEquipment, value);
                // Opening the equipment picker clears material focus, which also hides the
                // material picker through FocusSlot.
                if (ShowFocusEquipment)
                {
					FocusSlot = -1;
                }
            }
        }

        private ForgeCraftingMaterialLevelEntry[] focusMaterials;
        public ForgeCraftingMaterialLevelEntry[] FocusMaterials
        {
            get { return focusMaterials; }
            set
            {
                
                if (SetProperty(ref focusMaterials, value))
                {
                    UpdateFocusMateriaLevelEntries();
                }
            }
        }

        public Turbine.Collections.NotifyList<ForgeCraftingEquipmentLevelEntry> EquipmentAvailable
        {
            get { return equipmentAvailable; }
            set { SetProperty(ref equipmentAvailable, value); }
        }

        private bool hasMaterials = false;
        public bool HasMaterials
        {
            get { return hasMaterials; }
            set
            {
                SetProperty(ref hasMaterials, value);
                UpdateButtons();
            }
        }

        /// <summary>
        /// One row of the quality odds display. QualityLevel is 1-based, and Odds becomes a
        /// percentage with two decimals after UpdateQualityOdds.
        /// </summary>
        public class QualityOdd : NotificationObject
        {
            private int qualityLevel;
            public int QualityLevel
            {
                get { return qualityLevel; }
                set { SetProperty(ref qualityLevel, value); }
            }

            private float odds;
            public float Odds
            {
                get { return odds; }
                set { SetProperty(ref odds, value); }
            }
        }

        private QualityOdd[] qualityOdds;
        public QualityOdd[] QualityOdds
        {
            get { return qualityOdds; }
            set { SetProperty(ref qualityOdds, value); }
        }

        public int FocusSlot
        {
            get { return focusSlot; }
            set
            {
                SetProperty(ref focusSlot, value);
                // Negative values skip the refresh, because they would index MaterialSlots out of
                // range.
                if (FocusSlot >= 0)
                {
                    UpdateFocusMateriaLevelEntries();
                }
                ShowFocusMaterials = FocusSlot >= 0;
            }
        }

		Turbine.Logging.ILogger Log { get; set; }

        void Awake()
        {
			Log = LogManager.GetLogger<ForgeCraftingManager>();
            // The modifiers are fetched first, because SteelNeeded, read when steelQuantity is
            // built below, depends on the steel modifier.
            forgingSpeedModifier = PropertyModel.Current.GetPropertyModelEntry(ReservedDataID.Driven_ForgingSpeed);
            forgingSteelCostModifier = PropertyModel.Current.GetPropertyModelEntry(ReservedDataID.Driven_ForgingSteelCost);
            
            forgingSpeedModifier.PropertyChanged += OnForgingSpeedChange;
            forgingSteelCostModifier.PropertyChanged += OnForgingSteelCostChange;

			// Init Material Slots
			MaterialSlots = new ForgeCraftingMaterialSlot[(int)StaticDataProvider.Get<GameConstantTable>().Get(DataID.GetOrCreate("MaxMaterialSlots")).Value];
			for (int i = 0; i < MaterialSlots.Length; ++i)
			{
                MaterialSlots[i] = new ForgeCraftingMaterialSlot();
                MaterialSlots[i].SlotNumber = i;
			}
            // One picker row per material level, filled later by UpdateFocusMateriaLevelEntries.
            FocusMaterials = new ForgeCraftingMaterialLevelEntry[MaterialModel.MaterialMaxLevel];
            for (int i = 0; i < FocusMaterials.Length; ++i)
            {
                FocusMaterials[i] = new ForgeCraftingMaterialLevelEntry();
            }
            
            // The steel quantity starts from the current SteelNeeded and is updated by the
            // SteelNeeded setter.
            steelQuantity = new ItemQuantity(ReservedDataID.CurrencySteel, SteelNeeded);
            
            // The field is written directly, so no change is raised. Rows get quality levels 1 to
            // the count.
            qualityOdds = new QualityOdd[(int)StaticDataProvider.Get<GameConstantTable>().Get(ReservedDataID.GameConstantQualityCount).Value];
            for (int i = 0; i < QualityOdds.Length; ++i)
            {
                qualityOdds[i] = new QualityOdd();
                qualityOdds[i].QualityLevel = i + 1;
            }
        }
        
        void OnDisable()
        {
			// Pairs with the subscription in OnEnable, so a disabled screen stops reacting to
			// inventory changes.
			inventoryCache.InventoryUpdated -= HandleInventoryUpdate;
        }
        
        ForgeRecipeEntry recipeEntry;
        public ForgeRecipeEntry RecipeEntry
        {
            set { SetProperty(ref recipeEntry, value); }
            get { return recipeEntry; }
        }

        void OnEnable()
        {
            Bindings bindingsComponent = GetComponent<Bindings>();
            // The data context is replaced with this object below, so only the first enable reads
            // a recipe. Later enables keep the current one.
            if (bindingsComponent.DataContext is ForgeRecipeEntry)
            {
                RecipeEntry = (ForgeRecipeEntry)bindingsComponent.DataContext;
                FocusRecipeData = RecipeEntry.RecipeData;
                bindingsComponent.DataContext = this;
            }
            
			inventoryCache = ServiceProvider.Current.GetRequiredService<InventoryCache>();
            inventoryCache.InventoryUpdated += HandleInventoryUpdate;
            
            // Re-enabling resets focus to the first material slot and recomputes the filled state
            // and odds.
            FocusSlot = 0;
            ShowFocusEquipment = false;

            UpdateHasMaterials();
			UpdateQualityOdds();
        }

		private void UpdateMaterialSlots()
		{
			numberOfMaterialSlots = 0;

			// Slot i takes the recipe's material i, or null past the end of the list. Only slots
			// that SetMaterial leaves unlocked are counted.
			for (int i = 0; i < MaterialSlots.Length; ++i)
			{
				ItemQuantity quantity = null;
				
				if (FocusRecipeData.Materials.Count > i)
				{
					quantity = FocusRecipeData.Materials[i];
				}
				
				MaterialSlots[i].SetMaterial(quantity);
				
				if (!MaterialSlots[i].IsLocked)
				{
					numberOfMaterialSlots++;
				}
			}
		}

        private void UpdateEquipmentSlot()
        {
            // A recipe with RequiredEquipmentLevel 0 locks the equipment slot. Any earlier item is
            // cleared.
            EquipmentSlot.IsLocked = FocusRecipeData.RequiredEquipmentLevel == 0;
            EquipmentSlot.EquipmentEntry = null;
            EquipmentSlot.IsSlotted = false;
            // The show-equipment command's can-execute depends on IsLocked, so it is refreshed
            // here.
            ShowFocusEquipmentCommand.SafeUpdate();
        }

        private void UpdateEquipmentAvailable()
        {
            EquipmentAvailable.Clear();
            if (EquipmentSlot.IsLocked)
            {
                return;
            }
            
            // Gathers equipment at the recipe's required level, plus equipment at the item's
            // required castle level, or level 0 when that is unset.
            List<EquipmentModelEntry> equipment = ServiceProvider.Current.GetRequiredService<EquipmentModel>().GetEntriesForLevel(FocusRecipeData.RequiredEquipmentLevel);
            
            equipment.AddRange(ServiceProvider.Current.GetRequiredService<EquipmentModel>().GetEntriesForLevel(ItemData.RequiredCastleLevel.GetValueOrDefault()));
            
			if (equipment != null)
			{
				for (int i = 0; i < equipment.Count; ++i)
				{
					// Equipped items are left out of the picker.
					if (equipment[i].Equipped) continue;

					ForgeCraftingEquipmentLevelEntry entry = new ForgeCraftingEquipmentLevelEntry();
					entry.craftingManager = this;
					entry.EquipmentEntry = equipment[i];
					EquipmentAvailable.Add(entry);
				}
			}
            RaisePropertyChanged("EquipmentAvailable");
        }

        /// <summary>
        /// Each slotted material adds MaterialOddBase at its quality index. Slotted equipment adds
        /// that base times the material count at its level index. Each index from the lowest to
        /// below the highest gets highest minus index extra. The result is normalized to percent.
        /// For example, with a base of 10 and materials of quality 1 and 3, odds start at 10, 0,
        /// 10, the ramp adds 2 and 1 to give 12, 1, 10, and the total 23 gives 52.17, 4.35 and
        /// 43.48.
        /// </summary>
        private void UpdateQualityOdds()
        {
			//max quality
            int maxSlot = 0;
			
			//min quality
            int minSlot = 6;

            float total = 0;
            for (int i = 0; i < QualityOdds.Length; ++i)
            {
                QualityOdds[i].Odds = 0;
            }
			
            // When slots are still empty, all odds stay at zero.
            if (!HasMaterials) return;
            
            int numQualityItemSlot = 0;
            
            for (int i = 0; i < MaterialSlots.Length; ++i)
            {
                ForgeCraftingMaterialSlot materialSlot = MaterialSlots[i];
                
                if (materialSlot.IsLocked || !materialSlot.IsSlotted)
                {
                    continue;
                }
                
                // Material quality is 1-based, so it is turned into an array index.
                int quality = materialSlot.Quality - 1;
				
                QualityOdds[quality].Odds += StaticDataProvider.Get<GameConstantTable>().Get(DataID.GetOrCreate("MaterialOddBase")).Value;
                
                UpdateQualityMinMax(ref minSlot, ref maxSlot, quality);
                
                numQualityItemSlot++;
            }
            
            if (!EquipmentSlot.IsLocked && EquipmentSlot.IsSlotted)
            {
                // Equipment level is turned into an index and clamped at zero, so a level of 0
                // uses the lowest row.
                int quality = Mathf.Max(0, EquipmentSlot.EquipmentEntry.Level - 1);
                
                QualityOdds[quality].Odds += StaticDataProvider.Get<GameConstantTable>().Get(DataID.GetOrCreate("MaterialOddBase")).Value * numQualityItemSlot;
                
                UpdateQualityMinMax(ref minSlot, ref maxSlot, quality);
            }
            
            for (int i = 0; i < QualityOdds.Length; ++i)
            {
                // The highest index gets no ramp bonus, and every lower index in range gets one
                // more than the index above it.
                if (i >= minSlot && i < maxSlot)
                {
                    QualityOdds[i].Odds += maxSlot - i;
                }
                total += QualityOdds[i].Odds;
            }
            
            for (int i = 0; i < QualityOdds.Length; ++i)
            {
                QualityOdds[i].Odds /= total;
                QualityOdds[i].Odds *= 100;
                QualityOdds[i].Odds = (float)Math.Round(QualityOdds[i].Odds, 2);
            }
            
            RaisePropertyChanged("QualityOdds");
        }
        
        private void UpdateQualityMinMax(ref int minSlot, ref int maxSlot, int quality)
        {
            if (quality < minSlot) minSlot = quality;
            if (quality > maxSlot) maxSlot = quality;
        }
		
        /// <summary>
        /// Loads the focused slot's material entries, one per level, into the picker rows. Errors
        /// are logged, not thrown, because this also runs from property setters.
        /// </summary>
        private void UpdateFocusMateriaLevelEntries()
		{
            try
            {
                MaterialModel model = ServiceProvider.Current.GetRequiredService<MaterialModel>();

                if (MaterialSlots == null || FocusMaterials == null || FocusSlot >= MaterialSlots.Length) return;
                
                DataID focusMaterialDID = MaterialSlots[FocusSlot].MaterialData.DID;
                
                MaterialModelEntry[] materialEntries = model.GetOrCreateMaterialList(focusMaterialDID);
                
                for (int i = 0; i < materialEntries.Length; ++i)
                {
                    FocusMaterials[i].MaterialEntry = materialEntries[i];
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex.ToString());
            }
		}
        
        /// <summary>
        /// HasMaterials is true only when every unlocked material slot is filled and the equipment
        /// slot is either locked or filled. On false, the odds are cleared here; on true, callers
        /// recompute them.
        /// </summary>
        private void UpdateHasMaterials()
        {
            for (int i = 0; i < MaterialSlots.Length; ++i)
            {
                if (!MaterialSlots[i].IsLocked && !MaterialSlots[i].IsSlotted)
                {
                    HasMaterials = false;
                    UpdateQualityOdds();
                    return;
                }
            }

            if (!EquipmentSlot.IsLocked && !EquipmentSlot.IsSlotted)
            {
                HasMaterials = false;
                UpdateQualityOdds();
                return;
            }

            HasMaterials = true;
        }
        
        
        private ICommand forgeCommand;
        public ICommand ForgeCommand 
        {        
            get
            {
                if (forgeCommand == null)
                {
                    // The normal forge runs directly. The instant forge goes through a gold
                    // confirmation first.
                    forgeCommand = new PromiseCommand(arg => { return Forge(false); }, arg => { return CanForge(); });
                }
                return forgeCommand;
            }
        }

        private ICommand forgeCommandInstant;
        public ICommand ForgeCommandInstant 
        {        
            get
            {
                if (forgeCommandInstant == null)
                {
                    forgeCommandInstant = new RelayCommand(arg => { OpenConfirmCraftNow(); }, arg => { return CanForge(); });
                }
                return forgeCommandInstant;
            }
        }
        
        void OpenConfirmCraftNow()
        {
            string title = LocalizationService.Current.Get(ItemData.Name, true);
            string body = string.Format(LocalizationService.Current.Get("GOLDSPEND_CRAFTTHIS", true), InstantCost);
            
            // Confirming runs ConfirmedForgeCommandInstant, which forges with isInstant true.
            DialogUtils.ConfirmGoldSpendDialog(title, body, ConfirmedForgeCommandInstant, null);
        }
        
        
        private ICommand confirmedForgeCommandInstant = null;
        public ICommand ConfirmedForgeCommandInstant 
        {        
            get
            {
                if (confirmedForgeCommandInstant == null)
                {
                    confirmedForgeCommandInstant = new PromiseCommand(arg => { return Forge(true); }, arg => { return CanForge(); });
                }
                return confirmedForgeCommandInstant;
            }
        }
        
        private bool ItemWaiting()
        {
			InventoryCache inventoryCache = ServiceProvider.Current.GetRequiredService<InventoryCache>();
            System.Collections.ObjectModel.ReadOnlyCollection<InventoryItem> items = inventoryCache.GetItems(ReservedDataID.CraftingBag);
            return items.Count > 0;
        }

        /// <summary>
        /// Forging needs affordable steel, an empty crafting bag and all required slots filled.
        /// </summary>
        private bool CanForge()
        {
            if (!SteelCostIsMet)
            {
                return false;
			}
			
            if (ItemWaiting())
            {
                return false;
            }
            
			return HasMaterials;
        }

        private bool CanAfford()
        {
            long goldCount = ServiceProvider.Current.GetRequiredService<CurrencyModel>().GetOrCreateCurrencyEntry(ReservedDataID.CurrencyGold).quantity;
            if (goldCount < InstantCost)
            {
                return false;
            }
            return true;
        }

        private ICommand setFocusSlotCommand;
        public ICommand SetFocusSlotCommand
        {
            get
            {
                if (setFocusSlotCommand == null)
                {
                    // The command argument must be a boxed int slot index, or the cast throws.
                    setFocusSlotCommand = new RelayCommand(arg => { SetFocusSlot((int)arg); });
                }
                return setFocusSlotCommand;
            }
        }

        private void SetFocusSlot(int slot)
        {
            FocusSlot = slot;
            ShowFocusEquipment = false;
        }

        private ICommand showFocusEquipmentCommand;
        public ICommand ShowFocusEquipmentCommand
        {
            get
            {
                if (showFocusEquipmentCommand == null)
                {
                    showFocusEquipmentCommand = new RelayCommand(arg => { SetShowFocusEquipment(); },
                                                                 arg => { return !EquipmentSlot.IsLocked; });
                }
                return showFocusEquipmentCommand;
            }
        }

        private void SetShowFocusEquipment()
        {
            ShowFocusEquipment = true;
        }

        private ICommand slotFocusMaterialCommand;
        public ICommand SlotFocusMaterialCommand
        {
            get
            {
                if (slotFocusMaterialCommand == null)
                {
                    slotFocusMaterialCommand = new RelayCommand(arg => { SlotFocusMaterial((int)arg); });
                }
                return slotFocusMaterialCommand;
            }
        }

        private void SlotFocusMaterial(int quality)
        {
            // Picker argument quality is 1-based, as the lookup in CanSlotFocusMaterial shows.
            if (!CanSlotFocusMaterial(quality))
            {
                return;
            }
            MaterialSlots[FocusSlot].SlotMaterial(quality);
            UpdateHasMaterials();
            UpdateQualityOdds();
            

            // After filling, focus moves to the next unlocked slot. From the last one, it goes to
            // the equipment picker when that slot is unlocked, or wraps to slot 0. For example,
            // with 3 unlocked slots and focus 2 and no equipment, the new focus is (2 + 1) % 3 =
            // 0.
            if (numberOfMaterialSlots > 0)
            {
                if (FocusSlot + 1 == numberOfMaterialSlots && !EquipmentSlot.IsLocked)
                {
                    FocusSlot = -1;
                    ShowFocusEquipment = true;
                    return;
                }
                FocusSlot = (FocusSlot + 1) % numberOfMaterialSlots;
            }
        }

        private bool CanSlotFocusMaterial(int quality)
        {
            if (FocusMaterials.Length < quality)
            {
                return false;
            }
            // The slot's required quantity must not exceed what is owned at that quality level.
            return MaterialSlots[FocusSlot].Quantity <= FocusMaterials[quality - 1].Quantity;
        }
        
        public void SlotEquipment(EquipmentModelEntry equipmentEntry)
        {
            if (!CanSlotEquipment(equipmentEntry))
            {
                return;
            }
            EquipmentSlot.SlotEquipment(equipmentEntry);
            UpdateHasMaterials();
            UpdateQualityOdds();
            ShowFocusEquipment = false;
            // After equipment is chosen, the picker closes and focus returns to the first material
            // slot.
            FocusSlot = 0;
        }

        private bool CanSlotEquipment(EquipmentModelEntry equipmentEntry)
        {
            return true;
        }

        private void HandleInventoryUpdate(System.Object sender, InventoryUpdatedEventArgs args)
        {
            // Only crafting-bag changes affect CanForge, through ItemWaiting.
            if (args.BagType == ReservedDataID.CraftingBag)
            {
                UpdateButtons();
            }
        }

        /// <summary>
        /// Makes each forge command re-run its CanForge check, so buttons follow steel, materials
        /// and the crafting bag.
        /// </summary>
        private void UpdateButtons()
        {
            ForgeCommand.SafeUpdate();
            ForgeCommandInstant.SafeUpdate();
            ConfirmedForgeCommandInstant.SafeUpdate();
        }
    }
