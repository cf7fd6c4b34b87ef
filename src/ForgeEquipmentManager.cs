/*
 * Drives the forge screen. It lists every equipment slot, keeps one slot in focus, and builds that
 * slot's recipe list, limited by the player's lord level plus a configured offset and filtered by
 * the chosen filter. It also treats the item in the crafting bag as the craft in progress, with a
 * BuildingCraftingModel for its timer, a per-frame countdown and a gold cost to finish at once.
 * Inventory events resync the craft and rebuild recipes only for wallet or equipment changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using GameClient;
using GameShared;
using Turbine;
using Turbine.Collections;
using Turbine.ComponentModel;
using Turbine.Logging;
using Turbine.Unity;
using Turbine.Unity.Bindings;
using UnityEngine;

public class ForgeEquipmentManager : NotificationMonoBehaviour
{
	public NotifyList<ForgeEquipmentEntry> EquipmentSlotList
	{
		get
		{
			return this.equipmentSlotList;
		}
		set
		{
			this.SetProperty<NotifyList<ForgeEquipmentEntry>>(ref this.equipmentSlotList, value, "EquipmentSlotList");
		}
	}

	private void Awake()
	{
		// The offset is read once. It lets the recipe list reach that many levels above the
		// current lord level.
		this.recipeLordLevelDisplayOffset = (int)StaticDataProvider.Get<GameConstantTable>().Get((long)ForgeEquipmentManager.recipeLordLevelDisplayOffsetDID).Value;
		this.ForgeBuilding = ServiceProvider.Current.GetRequiredService<BuildingModel>().GetHighestLevelModelEntryForBuildingDID(ReservedDataID.ForgeBuilding);
		this.EquipmentSlotList = new NotifyList<ForgeEquipmentEntry>();
		EquipmentSlotTable equipmentSlotTable = StaticDataProvider.Get<EquipmentSlotTable>();
		// Adds one row per slot-table entry, in table order. Each row keeps a back reference so
		// its command can set FocusEquipmentSlot.
		foreach (EquipmentSlot equipmentSlotData in equipmentSlotTable.Values)
		{
			ForgeEquipmentEntry forgeEquipmentEntry = new ForgeEquipmentEntry();
			forgeEquipmentEntry.EquipmentSlotData = equipmentSlotData;
			forgeEquipmentEntry.ForgeManager = this;
			this.EquipmentSlotList.Add(forgeEquipmentEntry);
		}
		this.RecipeList = new NotifyList<ForgeRecipeEntry>();
		InventoryCache inventoryCache = ServiceProvider.Current.GetRequiredService<InventoryCache>();
		// Subscribed here and removed in OnDestroy, so the handler keeps running while the
		// panel is disabled.
		inventoryCache.InventoryUpdated += new EventHandler<InventoryUpdatedEventArgs>(this.HandleInventoryUpdate);
		base.RaisePropertyChanged("EquipmentSlotList");
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		InventoryCache inventoryCache = ServiceProvider.Current.GetRequiredService<InventoryCache>();
		inventoryCache.InventoryUpdated -= new EventHandler<InventoryUpdatedEventArgs>(this.HandleInventoryUpdate);
	}

	public EquipmentSlot FocusEquipmentSlot
	{
		get
		{
			return this.focusEquipmentSlot;
		}
		set
		{
			// The rows and recipes are refreshed after every assignment, even when SetProperty
			// found the value unchanged.
			this.SetProperty<EquipmentSlot>(ref this.focusEquipmentSlot, value, "FocusEquipmentSlot");
			foreach (ForgeEquipmentEntry forgeEquipmentEntry in this.EquipmentSlotList)
			{
				forgeEquipmentEntry.UpdateSelectedState();
			}
			this.UpdateRecipeList();
		}
	}

	public NotifyList<ForgeRecipeEntry> RecipeList
	{
		get
		{
			return this.recipeList;
		}
		set
		{
			this.SetProperty<NotifyList<ForgeRecipeEntry>>(ref this.recipeList, value, "RecipeList");
		}
	}

	private void OnEnable()
	{
		Bindings component = base.GetComponent<Bindings>();
		// When the panel was bound to a slot row, that slot becomes the focus and the bindings are
		// repointed at this manager.
		if (component.DataContext is ForgeEquipmentEntry)
		{
			this.FocusEquipmentSlot = ((ForgeEquipmentEntry)component.DataContext).EquipmentSlotData;
			component.DataContext = this;
		}
		if (this.FocusEquipmentSlot != null)
		{
			this.UpdateRecipeList();
		}
		else
		{
			// With no focus yet, the first slot is chosen, and the setter rebuilds the recipe
			// list.
			this.FocusEquipmentSlot = this.EquipmentSlotList[0].EquipmentSlotData;
		}
		// Null args sync the craft in progress without the extra recipe rebuild.
		this.HandleInventoryUpdate(this, null);
	}

	private void Update()
	{
		// While the craft is still running, the remaining time is copied each frame.
		// SecondsRemaining then recomputes InstantCost only when the value changes.
		if (this.CraftingModel != null && !this.CraftingModel.CanCollect)
		{
			this.SecondsRemaining = this.CraftingModel.SecondsRemaining;
		}
	}

	private void UpdateRecipeList()
	{
		this.RecipeList.Clear();
		// Setting the filter here also runs over the list just cleared, so it touches no entries.
		if (this.FilterMethod == ForgeEquipmentManager.FilterType.Invalid)
		{
			this.FilterMethod = ForgeEquipmentManager.FilterType.ShowAvailable;
		}
		int lordLevel = ServiceProvider.Current.GetRequiredService<ExperienceModel>().DisplayXP.Level;
		List<Recipe> allRecipesForEquipmentSlot = StaticDataProvider.Get<RecipeTable>().GetAllRecipesForEquipmentSlot(this.FocusEquipmentSlot.DID);
		ItemTable itemTable = StaticDataProvider.Get<ItemTable>();
		for (int i = 0; i < allRecipesForEquipmentSlot.Count; i++)
		{
			Item item = itemTable.Get((long)allRecipesForEquipmentSlot[i].DID);
			int? requiredLordLevel = item.RequiredLordLevel;
			// Only recipes whose item has a required lord level are kept, up to level plus offset.
			// At level 10 with offset 2, a recipe requiring 12 passes and one requiring 13 is left
			// out.
			if (requiredLordLevel != null && requiredLordLevel.GetValueOrDefault() <= lordLevel + this.recipeLordLevelDisplayOffset)
			{
				ForgeRecipeEntry forgeRecipeEntry = new ForgeRecipeEntry();
				forgeRecipeEntry.ItemData = item;
				forgeRecipeEntry.RecipeData = allRecipesForEquipmentSlot[i];
				// Inserting at the front lists the recipes in reverse table order. Each entry
				// applies the current filter as it is added.
				this.RecipeList.Insert(0, forgeRecipeEntry);
				forgeRecipeEntry.UpdateFiltering(this.FilterMethod);
			}
		}
		base.RaisePropertyChanged("RecipeList");
	}

	public ForgeEquipmentManager.FilterType FilterMethod
	{
		get
		{
			return this.filterMethod;
		}
		set
		{
			if (this.SetProperty<ForgeEquipmentManager.FilterType>(ref this.filterMethod, value, "FilterMethod"))
			{
				for (int i = 0; i < this.RecipeList.Count; i++)
				{
					this.RecipeList[i].UpdateFiltering(value);
				}
			}
		}
	}

	public BuildingModelEntry ForgeBuilding
	{
		get
		{
			return this.forgeBuilding;
		}
		set
		{
			this.SetProperty<BuildingModelEntry>(ref this.forgeBuilding, value, "ForgeBuilding");
		}
	}

	public BuildingCraftingModel CraftingModel
	{
		get
		{
			return this.craftingModel;
		}
		set
		{
			this.SetProperty<BuildingCraftingModel>(ref this.craftingModel, value, "CraftingModel");
		}
	}

	public InventoryItem InventoryItemInProgress
	{
		get
		{
			return this.inventoryItemInProgress;
		}
		set
		{
			// The in-progress item is resolved by turning its item_def number into a DataID and
			// looking that up in the item table.
			if (this.SetProperty<InventoryItem>(ref this.inventoryItemInProgress, value, "InventoryItemInProgress"))
			{
				InventoryItem inventoryItem = this.inventoryItemInProgress;
				if (inventoryItem != null)
				{
					ItemTable itemTable = StaticDataProvider.Get<ItemTable>();
					DataIDService current = DataIDService.Current;
					long item_def = this.InventoryItemInProgress.item_def;
					this.ItemInProgress = itemTable.Get((long)current.GetDataIDByID(item_def));
				}
				else
				{
					this.ItemInProgress = null;
				}
				// Raised even when the item becomes null; the getter below then returns an empty
				// string.
				base.RaisePropertyChanged("FormattedNameAndQuality");
			}
		}
	}

	public Item ItemInProgress
	{
		get
		{
			return this.itemInProgress;
		}
		set
		{
			this.SetProperty<Item>(ref this.itemInProgress, value, "ItemInProgress");
		}
	}

	public string FormattedNameAndQuality
	{
		get
		{
			if (this.ItemInProgress == null || this.InventoryItemInProgress == null)
			{
				return string.Empty;
			}
			return ItemModel.Current.FormattedNameAndQuality(this.ItemInProgress.Name, this.InventoryItemInProgress.level);
		}
	}

	public int SecondsRemaining
	{
		get
		{
			return this.secondsRemaining;
		}
		set
		{
			if (this.SetProperty<int>(ref this.secondsRemaining, value, "SecondsRemaining"))
			{
				this.InstantCost = (int)GoldConversionUtils.SecondsToGold(value);
			}
		}
	}

	public int InstantCost
	{
		get
		{
			return this.instantCost;
		}
		set
		{
			this.SetProperty<int>(ref this.instantCost, value, "InstantCost");
		}
	}

	public ICommand ClaimCraftCommand
	{
		get
		{
			if (this.claimCraftCommand == null)
			{
				this.claimCraftCommand = new RelayCommand(delegate(object arg)
				{
					// Assumes a craft model exists. After claiming, the model and item are
					// cleared, so a later inventory event builds a new model rather than updating
					// the claimed one.
					this.CraftingModel.ClaimCraft();
					this.CraftingModel = null;
					this.InventoryItemInProgress = null;
				});
			}
			return this.claimCraftCommand;
		}
	}

	private void HandleInventoryUpdate(object sender, InventoryUpdatedEventArgs args)
	{
		try
		{
			InventoryCache inventoryCache = ServiceProvider.Current.GetRequiredService<InventoryCache>();
			ReadOnlyCollection<InventoryItem> items = inventoryCache.GetItems((long)ReservedDataID.CraftingBag);
			// The first item in the crafting bag is treated as the craft in progress. An empty bag
			// means nothing is crafting.
			if (items.Count > 0)
			{
				this.InventoryItemInProgress = items[0];
				// A new model is made when none exists or when the bag now holds a different item
				// id. For the same item, only its timer status is refreshed.
				if (this.CraftingModel == null || this.InventoryItemInProgress.id != this.CraftingModel.ProductionTarget)
				{
					this.CraftingModel = new BuildingCraftingModel(this.ForgeBuilding, this.InventoryItemInProgress);
				}
				else
				{
					this.CraftingModel.UpdateTimerStatus(this.InventoryItemInProgress);
				}
			}
			else
			{
				this.CraftingModel = null;
				this.InventoryItemInProgress = null;
			}
			// Recipes are rebuilt only for wallet or equipment bag changes. The null args passed
			// from OnEnable skip this step.
			if (args != null && (args.BagType == ReservedDataID.WalletBag || args.BagType == ReservedDataID.EquipmentBag))
			{
				this.UpdateRecipeList();
			}
		}
		catch (Exception ex)
		{
			// Errors are logged and not rethrown, so no exception leaves this handler to reach
			// whoever raised the event.
			LogManager.GetLogger<ForgeEquipmentManager>().Error(ex.ToString());
		}
	}

	public int SelectedFilterIndex
	{
		get
		{
			return this.selectedFilterIndex;
		}
		set
		{
			this.SetProperty<int>(ref this.selectedFilterIndex, value, "SelectedFilterIndex");
			// The filter index is one below the enum value: index 0 gives ShowAvailable and 1
			// gives ShowCraftable, so a non-negative index never picks Invalid.
			this.FilterMethod = (ForgeEquipmentManager.FilterType)(value + 1);
		}
	}

	private NotifyList<ForgeEquipmentEntry> equipmentSlotList;

	private static DataID recipeLordLevelDisplayOffsetDID = DataID.GetOrCreate("RecipeLordLevelDisplayOffset");

	private int recipeLordLevelDisplayOffset;

	private EquipmentSlot focusEquipmentSlot;

	private NotifyList<ForgeRecipeEntry> recipeList;

	private ForgeEquipmentManager.FilterType filterMethod;

	private BuildingModelEntry forgeBuilding;

	private BuildingCraftingModel craftingModel;

	private InventoryItem inventoryItemInProgress;

	private Item itemInProgress;

	private int secondsRemaining;

	private int instantCost;

	private ICommand claimCraftCommand;

	private int selectedFilterIndex;

	public enum FilterType
	{
		/// <summary>
		/// Invalid is the field's default value. It is replaced by ShowAvailable on the first
		/// recipe rebuild.
		/// </summary>
		Invalid,
		ShowAvailable,
		ShowCraftable
	}
}
