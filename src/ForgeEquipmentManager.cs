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

// Token: 0x020001F5 RID: 501
public class ForgeEquipmentManager : NotificationMonoBehaviour
{
	// Token: 0x1700033C RID: 828
	// (get) Token: 0x06001260 RID: 4704 RVA: 0x0006BE36 File Offset: 0x0006A036
	// (set) Token: 0x06001261 RID: 4705 RVA: 0x0006BE3E File Offset: 0x0006A03E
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

	// Token: 0x06001262 RID: 4706 RVA: 0x0006BE54 File Offset: 0x0006A054
	private void Awake()
	{
		// The offset lets recipes up to this many levels above the player's level show in the
		// list.
		this.recipeLordLevelDisplayOffset = (int)StaticDataProvider.Get<GameConstantTable>().Get((long)ForgeEquipmentManager.recipeLordLevelDisplayOffsetDID).Value;
		this.ForgeBuilding = ServiceProvider.Current.GetRequiredService<BuildingModel>().GetHighestLevelModelEntryForBuildingDID(ReservedDataID.ForgeBuilding);
		this.EquipmentSlotList = new NotifyList<ForgeEquipmentEntry>();
		EquipmentSlotTable equipmentSlotTable = StaticDataProvider.Get<EquipmentSlotTable>();
		// One entry per row of the slot table, in the table's enumeration order; OnEnable falls
		// back to the first one.
		foreach (EquipmentSlot equipmentSlotData in equipmentSlotTable.Values)
		{
			ForgeEquipmentEntry forgeEquipmentEntry = new ForgeEquipmentEntry();
			forgeEquipmentEntry.EquipmentSlotData = equipmentSlotData;
			forgeEquipmentEntry.ForgeManager = this;
			this.EquipmentSlotList.Add(forgeEquipmentEntry);
		}
		this.RecipeList = new NotifyList<ForgeRecipeEntry>();
		InventoryCache requiredService = ServiceProvider.Current.GetRequiredService<InventoryCache>();
		// Subscribed here and removed in OnDestroy, so the handler keeps running while the
		// panel is disabled.
		requiredService.InventoryUpdated += new EventHandler<InventoryUpdatedEventArgs>(this.HandleInventoryUpdate);
		base.RaisePropertyChanged("EquipmentSlotList");
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		InventoryCache requiredService = ServiceProvider.Current.GetRequiredService<InventoryCache>();
		requiredService.InventoryUpdated -= new EventHandler<InventoryUpdatedEventArgs>(this.HandleInventoryUpdate);
	}

	// Token: 0x1700033D RID: 829
	// (get) Token: 0x06001263 RID: 4707 RVA: 0x0006BF3C File Offset: 0x0006A13C
	// (set) Token: 0x06001264 RID: 4708 RVA: 0x0006BF44 File Offset: 0x0006A144
	public EquipmentSlot FocusEquipmentSlot
	{
		get
		{
			return this.focusEquipmentSlot;
		}
		set
		{
			// Setting the same slot again still refreshes the selection and rebuilds the recipes,
			// since the return value of SetProperty is ignored.
			this.SetProperty<EquipmentSlot>(ref this.focusEquipmentSlot, value, "FocusEquipmentSlot");
			foreach (ForgeEquipmentEntry forgeEquipmentEntry in this.EquipmentSlotList)
			{
				forgeEquipmentEntry.UpdateSelectedState();
			}
			this.UpdateRecipeList();
		}
	}

	// Token: 0x1700033E RID: 830
	// (get) Token: 0x06001265 RID: 4709 RVA: 0x0006BFB4 File Offset: 0x0006A1B4
	// (set) Token: 0x06001266 RID: 4710 RVA: 0x0006BFBC File Offset: 0x0006A1BC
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

	// Token: 0x06001267 RID: 4711 RVA: 0x0006BFD4 File Offset: 0x0006A1D4
	private void OnEnable()
	{
		Bindings component = base.GetComponent<Bindings>();
		// A panel bound to a single slot entry takes that slot as its focus, then rebinds itself
		// as the data context.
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
			// With no focus yet, the first slot is chosen; this throws if the slot table is empty.
			this.FocusEquipmentSlot = this.EquipmentSlotList[0].EquipmentSlotData;
		}
		// A null args only refreshes the craft in progress; the recipe list is rebuilt just for
		// wallet or equipment bag updates.
		this.HandleInventoryUpdate(this, null);
	}

	// Token: 0x06001268 RID: 4712 RVA: 0x0006C04E File Offset: 0x0006A24E
	private void Update()
	{
		// The countdown stops updating once the craft can be collected, so SecondsRemaining keeps
		// its last value.
		if (this.CraftingModel != null && !this.CraftingModel.CanCollect)
		{
			this.SecondsRemaining = this.CraftingModel.SecondsRemaining;
		}
	}

	// Token: 0x06001269 RID: 4713 RVA: 0x0006C078 File Offset: 0x0006A278
	private void UpdateRecipeList()
	{
		this.RecipeList.Clear();
		if (this.FilterMethod == ForgeEquipmentManager.FilterType.Invalid)
		{
			// A fresh manager starts with Invalid (the enum default), so the first build uses
			// ShowAvailable.
			this.FilterMethod = ForgeEquipmentManager.FilterType.ShowAvailable;
		}
		int lordLevel = ServiceProvider.Current.GetRequiredService<ExperienceModel>().DisplayXP.Level;
		List<Recipe> allRecipesForEquipmentSlot = StaticDataProvider.Get<RecipeTable>().GetAllRecipesForEquipmentSlot(this.FocusEquipmentSlot.DID);
		ItemTable itemTable = StaticDataProvider.Get<ItemTable>();
		for (int i = 0; i < allRecipesForEquipmentSlot.Count; i++)
		{
			Item item = itemTable.Get((long)allRecipesForEquipmentSlot[i].DID);
			int? requiredLordLevel = item.RequiredLordLevel;
			// Recipes whose item has no required level are never shown. For example, at level 10
			// with an offset of 2, items requiring up to level 12 are listed.
			if (requiredLordLevel != null && requiredLordLevel.GetValueOrDefault() <= lordLevel + this.recipeLordLevelDisplayOffset)
			{
				ForgeRecipeEntry forgeRecipeEntry = new ForgeRecipeEntry();
				forgeRecipeEntry.ItemData = item;
				forgeRecipeEntry.RecipeData = allRecipesForEquipmentSlot[i];
				// Inserting at index 0 reverses the table order, so the last recipe returned
				// appears first.
				this.RecipeList.Insert(0, forgeRecipeEntry);
				forgeRecipeEntry.UpdateFiltering(this.FilterMethod);
			}
		}
		base.RaisePropertyChanged("RecipeList");
	}

	// Token: 0x1700033F RID: 831
	// (get) Token: 0x0600126A RID: 4714 RVA: 0x0006C11E File Offset: 0x0006A31E
	// (set) Token: 0x0600126B RID: 4715 RVA: 0x0006C128 File Offset: 0x0006A328
	public ForgeEquipmentManager.FilterType FilterMethod
	{
		get
		{
			return this.filterMethod;
		}
		set
		{
			// Entries are refiltered only when the filter value actually changes.
			if (this.SetProperty<ForgeEquipmentManager.FilterType>(ref this.filterMethod, value, "FilterMethod"))
			{
				for (int i = 0; i < this.RecipeList.Count; i++)
				{
					this.RecipeList[i].UpdateFiltering(value);
				}
			}
		}
	}

	// Token: 0x17000340 RID: 832
	// (get) Token: 0x0600126C RID: 4716 RVA: 0x0006C174 File Offset: 0x0006A374
	// (set) Token: 0x0600126D RID: 4717 RVA: 0x0006C17C File Offset: 0x0006A37C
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

	// Token: 0x17000341 RID: 833
	// (get) Token: 0x0600126E RID: 4718 RVA: 0x0006C191 File Offset: 0x0006A391
	// (set) Token: 0x0600126F RID: 4719 RVA: 0x0006C199 File Offset: 0x0006A399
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

	// Token: 0x17000342 RID: 834
	// (get) Token: 0x06001270 RID: 4720 RVA: 0x0006C1AE File Offset: 0x0006A3AE
	// (set) Token: 0x06001271 RID: 4721 RVA: 0x0006C1B6 File Offset: 0x0006A3B6
	public InventoryItem InventoryItemInProgress
	{
		get
		{
			return this.inventoryItemInProgress;
		}
		set
		{
			if (this.SetProperty<InventoryItem>(ref this.inventoryItemInProgress, value, "InventoryItemInProgress"))
			{
				InventoryItem inventoryItem = this.inventoryItemInProgress;
				if (inventoryItem != null)
				{
					ItemTable itemTable = StaticDataProvider.Get<ItemTable>();
					DataIDService current = DataIDService.Current;
					long item_def = this.InventoryItemInProgress.item_def;
					// The item ID is a string, mapped to a DataID before the item lookup.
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

	// Token: 0x17000343 RID: 835
	// (get) Token: 0x06001272 RID: 4722 RVA: 0x0006C239 File Offset: 0x0006A439
	// (set) Token: 0x06001273 RID: 4723 RVA: 0x0006C241 File Offset: 0x0006A441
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

	// Token: 0x17000344 RID: 836
	// (get) Token: 0x06001274 RID: 4724 RVA: 0x0006C256 File Offset: 0x0006A456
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

	// Token: 0x17000345 RID: 837
	// (get) Token: 0x06001275 RID: 4725 RVA: 0x0006C278 File Offset: 0x0006A478
	// (set) Token: 0x06001276 RID: 4726 RVA: 0x0006C280 File Offset: 0x0006A480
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
				// The gold cost is recomputed only when the whole-second value changes, so once
				// per second while counting.
				this.InstantCost = (int)GoldConversionUtils.SecondsToGold(value);
			}
		}
	}

	// Token: 0x17000346 RID: 838
	// (get) Token: 0x06001277 RID: 4727 RVA: 0x0006C2A3 File Offset: 0x0006A4A3
	// (set) Token: 0x06001278 RID: 4728 RVA: 0x0006C2AB File Offset: 0x0006A4AB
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

	// Token: 0x17000347 RID: 839
	// (get) Token: 0x06001279 RID: 4729 RVA: 0x0006C2C0 File Offset: 0x0006A4C0
	public ICommand ClaimCraftCommand
	{
		get
		{
			if (this.claimCraftCommand == null)
			{
				this.claimCraftCommand = new RelayCommand(delegate(object arg)
				{
					// Both fields are cleared right away, so the panel drops the craft without
					// waiting for the claim to finish.
					this.CraftingModel.ClaimCraft();
					this.CraftingModel = null;
					this.InventoryItemInProgress = null;
				});
			}
			return this.claimCraftCommand;
		}
	}

	// Token: 0x0600127A RID: 4730 RVA: 0x0006C2F4 File Offset: 0x0006A4F4
	private void HandleInventoryUpdate(object sender, InventoryUpdatedEventArgs args)
	{
		try
		{
			InventoryCache requiredService = ServiceProvider.Current.GetRequiredService<InventoryCache>();
			ReadOnlyCollection<InventoryItem> items = requiredService.GetItems((long)ReservedDataID.CraftingBag);
			// Only the first item in the crafting bag is tracked as the running craft.
			if (items.Count > 0)
			{
				this.InventoryItemInProgress = items[0];
				// A new craft model is built when none exists or the bag item differs from the
				// current target; otherwise the existing timer is refreshed.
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
			if (args != null && (args.BagType == ReservedDataID.WalletBag || args.BagType == ReservedDataID.EquipmentBag))
			{
				this.UpdateRecipeList();
			}
		}
		catch (Exception ex)
		{
			// Any failure is logged and swallowed, so one bad update cannot break the event chain.
			LogManager.GetLogger<ForgeEquipmentManager>().Error(ex.ToString());
		}
	}

	// Token: 0x17000348 RID: 840
	// (get) Token: 0x0600127B RID: 4731 RVA: 0x0006C3E8 File Offset: 0x0006A5E8
	// (set) Token: 0x0600127C RID: 4732 RVA: 0x0006C3F0 File Offset: 0x0006A5F0
	public int SelectedFilterIndex
	{
		get
		{
			return this.selectedFilterIndex;
		}
		set
		{
			this.SetProperty<int>(ref this.selectedFilterIndex, value, "SelectedFilterIndex");
			// The list index is zero based and skips Invalid: index 0 is ShowAvailable and index 1
			// is ShowCraftable.
			this.FilterMethod = (ForgeEquipmentManager.FilterType)(value + 1);
		}
	}

	// Token: 0x04000D49 RID: 3401
	private NotifyList<ForgeEquipmentEntry> equipmentSlotList;

	// Token: 0x04000D4A RID: 3402
	private static DataID recipeLordLevelDisplayOffsetDID = DataID.GetOrCreate("RecipeLordLevelDisplayOffset");

	// Token: 0x04000D4B RID: 3403
	private int recipeLordLevelDisplayOffset;

	// Token: 0x04000D4C RID: 3404
	private EquipmentSlot focusEquipmentSlot;

	// Token: 0x04000D4D RID: 3405
	private NotifyList<ForgeRecipeEntry> recipeList;

	// Token: 0x04000D4E RID: 3406
	private ForgeEquipmentManager.FilterType filterMethod;

	// Token: 0x04000D4F RID: 3407
	private BuildingModelEntry forgeBuilding;

	// Token: 0x04000D50 RID: 3408
	private BuildingCraftingModel craftingModel;

	// Token: 0x04000D51 RID: 3409
	private InventoryItem inventoryItemInProgress;

	// Token: 0x04000D52 RID: 3410
	private Item itemInProgress;

	// Token: 0x04000D53 RID: 3411
	private int secondsRemaining;

	// Token: 0x04000D54 RID: 3412
	private int instantCost;

	// Token: 0x04000D55 RID: 3413
	private ICommand claimCraftCommand;

	// Token: 0x04000D56 RID: 3414
	private int selectedFilterIndex;

	// Token: 0x020001F6 RID: 502
	public enum FilterType
	{
		// Token: 0x04000D58 RID: 3416
		Invalid,
		// Token: 0x04000D59 RID: 3417
		ShowAvailable,
		// Token: 0x04000D5A RID: 3418
		ShowCraftable
	}
}
