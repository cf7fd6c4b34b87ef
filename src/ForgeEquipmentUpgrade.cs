using System;
using System.Collections.Generic;
using CraftingServiceClient;
using GameClient;
using GameShared;
using Turbine;
using Turbine.Collections;
using Turbine.ComponentModel;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Tasks;
using UnityEngine;

// Token: 0x020001F8 RID: 504
public class ForgeEquipmentUpgrade : PanelView, IInitializable
{
	// Token: 0x0600127E RID: 4734 RVA: 0x0006C44C File Offset: 0x0006A64C
	public void Initialize(object arg, object panelType)
	{
		// The TargetEquipment setter also resets the slots and rebuilds the ingredients before the
		// recipe is resolved.
		this.TargetEquipment = (EquipmentModelEntry)arg;
		Recipe recipe;
		// Without a recipe for the equipment, RecipeEntry stays as it was and the property strings
		// are not refreshed.
		if (StaticDataProvider.Get<RecipeTable>().TryGet(this.TargetEquipment.EquipmentStaticData.DID, out recipe))
		{
			this.RecipeEntry = new ForgeRecipeEntry();
			this.RecipeEntry.ItemData = StaticDataProvider.Get<ItemTable>().Get((long)recipe.DID);
			this.RecipeEntry.RecipeData = recipe;
			this.UpdatePropertyStrings();
		}
	}

	// Token: 0x0600127F RID: 4735 RVA: 0x0006C4C8 File Offset: 0x0006A6C8
	private void OnEnable()
	{
		if (this.TargetEquipment != null)
		{
			this.UpdateIngredients();
			base.RaisePropertyChanged("RecipeEntry");
			// Slot selection starts again from the first slot each time the panel is shown.
			this.CurrentSlot = 0;
		}
	}

	// Token: 0x17000349 RID: 841
	// (get) Token: 0x06001280 RID: 4736 RVA: 0x0006C4EB File Offset: 0x0006A6EB
	// (set) Token: 0x06001281 RID: 4737 RVA: 0x0006C4F3 File Offset: 0x0006A6F3
	public ForgeRecipeEntry RecipeEntry
	{
		get
		{
			return this.recipeEntry;
		}
		set
		{
			this.SetProperty<ForgeRecipeEntry>(ref this.recipeEntry, value, "RecipeEntry");
		}
	}

	// Token: 0x1700034A RID: 842
	// (get) Token: 0x06001282 RID: 4738 RVA: 0x0006C508 File Offset: 0x0006A708
	// (set) Token: 0x06001283 RID: 4739 RVA: 0x0006C510 File Offset: 0x0006A710
	public EquipmentModelEntry TargetEquipment
	{
		get
		{
			return this.targetEquipment;
		}
		set
		{
			this.SetProperty<EquipmentModelEntry>(ref this.targetEquipment, value, "TargetEquipment");
			// The upgrade target is one quality above the current level. For example, level 2 aims
			// at quality 3, and the ring shows 1.
			this.TargetQuality = this.TargetEquipment.Level + 1;
			this.CurrentLevelForQualityRing = this.TargetEquipment.Level - 1;
			// The slots are cleared before the ingredients are rebuilt, so pieces that were
			// slotted go back to the pool as fresh counts.
			this.UpdateSlots();
			this.UpdateIngredients();
			base.RaisePropertyChanged("CurrentQualityString");
			this.UpgradeEquipmentCommand.SafeUpdate();
		}
	}

	// Token: 0x1700034B RID: 843
	// (get) Token: 0x06001284 RID: 4740 RVA: 0x0006C584 File Offset: 0x0006A784
	// (set) Token: 0x06001285 RID: 4741 RVA: 0x0006C58C File Offset: 0x0006A78C
	public NotifyList<string> FormattedPropertyValuesAfterUpgrade
	{
		get
		{
			return this.formattedPropertyValuesAfterUpgrade;
		}
		set
		{
			this.SetProperty<NotifyList<string>>(ref this.formattedPropertyValuesAfterUpgrade, value, "FormattedPropertyValuesAfterUpgrade");
		}
	}

	// Token: 0x06001286 RID: 4742 RVA: 0x0006C5A4 File Offset: 0x0006A7A4
	private void UpdatePropertyStrings()
	{
		this.FormattedPropertyValuesAfterUpgrade.Clear();
		for (int i = 0; i < this.RecipeEntry.Properties.Count; i++)
		{
			if (this.RecipeEntry.Properties[i] != null)
			{
				// Quality is one based while the outer list is zero based, so quality 3 reads
				// index 2. Null properties are skipped, so the output indexes need not match the
				// input indexes.
				this.FormattedPropertyValuesAfterUpgrade.Add(this.RecipeEntry.FormattedPropertyValuesPerQuality[this.TargetQuality - 1][i]);
			}
		}
	}

	// Token: 0x1700034C RID: 844
	// (get) Token: 0x06001287 RID: 4743 RVA: 0x0006C618 File Offset: 0x0006A818
	public string CurrentQualityString
	{
		get
		{
			// The key uses level minus one, the same zero-based quality as the success message.
			return LocalizationService.Current.Get(string.Format("EQUIPMENT_QUALITY_{0}", this.TargetEquipment.Level - 1), true);
		}
	}

	// Token: 0x1700034D RID: 845
	// (get) Token: 0x06001288 RID: 4744 RVA: 0x0006C64E File Offset: 0x0006A84E
	// (set) Token: 0x06001289 RID: 4745 RVA: 0x0006C656 File Offset: 0x0006A856
	public int TargetQuality
	{
		get
		{
			return this.targetQuality;
		}
		set
		{
			this.SetProperty<int>(ref this.targetQuality, value, "TargetQuality");
		}
	}

	// Token: 0x1700034E RID: 846
	// (get) Token: 0x0600128A RID: 4746 RVA: 0x0006C66B File Offset: 0x0006A86B
	// (set) Token: 0x0600128B RID: 4747 RVA: 0x0006C673 File Offset: 0x0006A873
	public int CurrentLevelForQualityRing
	{
		get
		{
			return this.currentLevelForQualityRing;
		}
		set
		{
			this.SetProperty<int>(ref this.currentLevelForQualityRing, value, "CurrentLevelForQualityRing");
		}
	}

	// Token: 0x1700034F RID: 847
	// (get) Token: 0x0600128C RID: 4748 RVA: 0x0006C688 File Offset: 0x0006A888
	// (set) Token: 0x0600128D RID: 4749 RVA: 0x0006C690 File Offset: 0x0006A890
	public NotifyList<ForgeEquipmentUpgradeSlot> SlottedEquipmentEntries
	{
		get
		{
			return this.slottedEquipmentEntries;
		}
		set
		{
			this.SetProperty<NotifyList<ForgeEquipmentUpgradeSlot>>(ref this.slottedEquipmentEntries, value, "SlottedEquipmentEntries");
		}
	}

	// Token: 0x17000350 RID: 848
	// (get) Token: 0x0600128E RID: 4750 RVA: 0x0006C6A5 File Offset: 0x0006A8A5
	// (set) Token: 0x0600128F RID: 4751 RVA: 0x0006C6AD File Offset: 0x0006A8AD
	public NotifyList<bool> EquipmentSlotted
	{
		get
		{
			return this.equipmentSlotted;
		}
		set
		{
			this.SetProperty<NotifyList<bool>>(ref this.equipmentSlotted, value, "EquipmentSlotted");
		}
	}

	// Token: 0x17000351 RID: 849
	// (get) Token: 0x06001290 RID: 4752 RVA: 0x0006C6C2 File Offset: 0x0006A8C2
	// (set) Token: 0x06001291 RID: 4753 RVA: 0x0006C6CA File Offset: 0x0006A8CA
	public NotifyList<ForgeEquipmentUpgradeIngredientEntry> Ingredients
	{
		get
		{
			return this.ingredients;
		}
		set
		{
			this.SetProperty<NotifyList<ForgeEquipmentUpgradeIngredientEntry>>(ref this.ingredients, value, "Ingredients");
		}
	}

	// Token: 0x17000352 RID: 850
	// (get) Token: 0x06001292 RID: 4754 RVA: 0x0006C6DF File Offset: 0x0006A8DF
	public List<int> Slots
	{
		get
		{
			return this.slots;
		}
	}

	// Token: 0x17000353 RID: 851
	// (get) Token: 0x06001293 RID: 4755 RVA: 0x0006C6E7 File Offset: 0x0006A8E7
	// (set) Token: 0x06001294 RID: 4756 RVA: 0x0006C6EF File Offset: 0x0006A8EF
	public int CurrentSlot
	{
		get
		{
			return this.currentSlot;
		}
		set
		{
			this.SetProperty<int>(ref this.currentSlot, value, "CurrentSlot");
			this.SelectSlotCommand.SafeUpdate();
			base.RaisePropertyChanged("EquipmentSlotted");
		}
	}

	// Token: 0x17000354 RID: 852
	// (get) Token: 0x06001295 RID: 4757 RVA: 0x0006C717 File Offset: 0x0006A917
	// (set) Token: 0x06001296 RID: 4758 RVA: 0x0006C71F File Offset: 0x0006A91F
	public bool ShowIngredients
	{
		get
		{
			return this.showIngredients;
		}
		set
		{
			this.SetProperty<bool>(ref this.showIngredients, value, "ShowIngredients");
		}
	}

	// Token: 0x06001297 RID: 4759 RVA: 0x0006C734 File Offset: 0x0006A934
	private void UpdateSlots()
	{
		if (this.SlottedEquipmentEntries == null)
		{
			// The upgrade always takes exactly three pieces, matching the three flags in
			// EquipmentSlotted and the three entries in Slots.
			this.SlottedEquipmentEntries = new NotifyList<ForgeEquipmentUpgradeSlot>
			{
				new ForgeEquipmentUpgradeSlot(),
				new ForgeEquipmentUpgradeSlot(),
				new ForgeEquipmentUpgradeSlot()
			};
		}
		for (int i = 0; i < this.SlottedEquipmentEntries.Count; i++)
		{
			this.SlottedEquipmentEntries[i].Equipment = null;
			// EquipmentSlotted needs at least as many items as there are slots; its initial list
			// has three.
			this.EquipmentSlotted[i] = false;
			base.RaisePropertyChanged("SlottedEquipmentEntries");
		}
		base.RaisePropertyChanged("EquipmentSlotted");
	}

	// Token: 0x06001298 RID: 4760 RVA: 0x0006C7B8 File Offset: 0x0006A9B8
	private void UpdateIngredients()
	{
		this.Ingredients.Clear();
		EquipmentModel equipmentModel = ServiceProvider.Current.GetRequiredService<EquipmentModel>();
		equipmentModel.RefreshEquipment();
		// Candidates come only from equipment at the same castle level as the target; a missing
		// required level falls back to 0.
		List<EquipmentModelEntry> entriesForLevel = equipmentModel.GetEntriesForLevel(this.TargetEquipment.EquipmentStaticData.RequiredCastleLevel.GetValueOrDefault());
		for (int i = 0; i < entriesForLevel.Count; i++)
		{
			int countAdjustment = 0;
			// Equipped pieces and pieces of any other level are never offered.
			if (!entriesForLevel[i].Equipped)
			{
				if (entriesForLevel[i].Level == this.TargetQuality - 1)
				{
					if (entriesForLevel[i].EquipmentDID == this.TargetEquipment.EquipmentDID)
					{
						// The target itself is one of its own copies, so one copy is removed from
						// the count, and the entry is dropped when it is the only one.
						if (entriesForLevel[i].Quantity == 1L)
						{
							continue;
						}
						countAdjustment = -1;
					}
					ForgeEquipmentUpgradeIngredientEntry forgeEquipmentUpgradeIngredientEntry = new ForgeEquipmentUpgradeIngredientEntry(entriesForLevel[i], this);
					forgeEquipmentUpgradeIngredientEntry.Count += countAdjustment;
					this.Ingredients.Add(forgeEquipmentUpgradeIngredientEntry);
				}
			}
		}
	}

	// Token: 0x06001299 RID: 4761 RVA: 0x0006C898 File Offset: 0x0006AA98
	public void SelectEquipment(ForgeEquipmentUpgradeIngredientEntry entry)
	{
		ForgeEquipmentUpgradeSlot forgeEquipmentUpgradeSlot = this.SlottedEquipmentEntries[this.CurrentSlot];
		// Taking a piece lowers its count, and its entry leaves the pool at zero, so the same
		// stack can fill several slots until it runs out.
		entry.Count--;
		if (entry.Count == 0)
		{
			this.Ingredients.Remove(entry);
		}
		if (forgeEquipmentUpgradeSlot.Equipment != null)
		{
			// A piece being replaced goes back to the pool, and is re-added to the list when its
			// count comes back up from zero.
			forgeEquipmentUpgradeSlot.Equipment.Count++;
			if (forgeEquipmentUpgradeSlot.Equipment.Count == 1)
			{
				this.Ingredients.Add(forgeEquipmentUpgradeSlot.Equipment);
			}
		}
		forgeEquipmentUpgradeSlot.Equipment = entry;
		this.EquipmentSlotted[this.CurrentSlot] = true;
		base.RaisePropertyChanged("SlottedEquipmentEntries");
		this.UpgradeEquipmentCommand.SafeUpdate();
		// Focus moves on to the next slot and wraps after the third, e.g. 2 goes back to 0.
		this.CurrentSlot = (this.CurrentSlot + 1) % this.Slots.Count;
	}

	// Token: 0x17000355 RID: 853
	// (get) Token: 0x0600129A RID: 4762 RVA: 0x0006C94D File Offset: 0x0006AB4D
	public ICommand SelectSlotCommand
	{
		get
		{
			if (this.selectSlotCommand == null)
			{
				this.selectSlotCommand = new RelayCommand(delegate(object arg)
				{
					// The command argument must be a boxed int slot index; anything else throws an
					// invalid cast.
					this.SelectSlot((int)arg);
				});
			}
			return this.selectSlotCommand;
		}
	}

	// Token: 0x0600129B RID: 4763 RVA: 0x0006C96F File Offset: 0x0006AB6F
	private void SelectSlot(int slot)
	{
		this.CurrentSlot = slot;
	}

	// Token: 0x17000356 RID: 854
	// (get) Token: 0x0600129C RID: 4764 RVA: 0x0006C978 File Offset: 0x0006AB78
	public ICommand UpgradeEquipmentCommand
	{
		get
		{
			if (this.upgradeEquipmentCommand == null)
			{
				this.upgradeEquipmentCommand = new PromiseCommand(delegate(object arg)
				{
					return this.UpgradeEquipment();
				}, (object arg) => this.CanUpgradeEquipment());
			}
			return this.upgradeEquipmentCommand;
		}
	}

	// Token: 0x0600129E RID: 4766 RVA: 0x0006C9A4 File Offset: 0x0006ABA4
	private IPromise UpgradeEquipment()
	{
		CraftingService craftingService = ServiceProvider.Current.GetRequiredService<CraftingService>();
		IUnityTaskScheduler unityTaskScheduler = ServiceProvider.Current.GetRequiredService<IUnityTaskScheduler>();
		LocalizationService current = LocalizationService.Current;
		// The message is built before the request, from the level the piece has before the
		// upgrade.
		string successMsg = string.Format(current.Get("EQUIPMENT_FORGE_UPGRADESUCCESS", true), new object[]
		{
			current.Get(string.Format("EQUIPMENT_QUALITY_{0}", this.TargetEquipment.Level - 1), true),
			this.TargetEquipment.LocalizedName,
			current.Get(string.Format("EQUIPMENT_QUALITY_{0}", this.TargetEquipment.Level), true)
		});
		this.slottedDIDs.Clear();
		for (int i = 0; i < this.SlottedEquipmentEntries.Count; i++)
		{
			// This assumes every slot is filled, which CanUpgradeEquipment checks before the
			// command is enabled.
			this.slottedDIDs.Add(this.SlottedEquipmentEntries[i].Equipment.Equipment.EquipmentDID);
		}
		return craftingService.SynthesizeEquipmentDeferred(this.TargetEquipment.EquipmentDID, this.slottedDIDs, this.TargetQuality).Then(unityTaskScheduler, delegate(InventoryResponse inventoryResponse)
		{
			DialogUtils.CreateCookie(LocalizationService.Current.Get("EQUIPMENT_FORGE_UPGRADENOTIFICATION_TITLE", true), successMsg, DialogUtils.CookieType.MED, string.Empty);
			InventoryCache inventoryCache = ServiceProvider.Current.GetRequiredService<InventoryCache>();
			// The server response replaces the inventory with absolute values instead of applying
			// deltas.
			inventoryCache.UpdateInventory(inventoryResponse, InventoryUpdateType.Absolute);
		}).Catch(delegate(Exception exc)
		{
			Debug.LogError(string.Format("Failed to upgrade equipment [{0}] to [{1}]! Error: [{2}]", this.TargetEquipment.LocalizedName, this.TargetQuality, exc));
			CommonErrorHandler.Handle(exc);
		}).Always(delegate(Exception ex)
		{
			// The panel is closed whether the upgrade succeeds or fails.
			ServiceProvider.Current.GetRequiredService<PanelViewService>().PanelViewStack.PopPanel();
		});
	}

	// Token: 0x0600129F RID: 4767 RVA: 0x0006CA8C File Offset: 0x0006AC8C
	private bool CanUpgradeEquipment()
	{
		for (int i = 0; i < this.SlottedEquipmentEntries.Count; i++)
		{
			if (this.SlottedEquipmentEntries[i].Equipment == null)
			{
				return false;
			}
		}
		return true;
	}

	// Token: 0x04000D61 RID: 3425
	private List<DataID> slottedDIDs = new List<DataID>();

	// Token: 0x04000D62 RID: 3426
	private ForgeRecipeEntry recipeEntry;

	// Token: 0x04000D63 RID: 3427
	private EquipmentModelEntry targetEquipment;

	// Token: 0x04000D64 RID: 3428
	private int targetQuality;

	// Token: 0x04000D65 RID: 3429
	private int currentLevelForQualityRing;

	// Token: 0x04000D66 RID: 3430
	private NotifyList<ForgeEquipmentUpgradeSlot> slottedEquipmentEntries;

	// Token: 0x04000D67 RID: 3431
	private NotifyList<string> formattedPropertyValuesAfterUpgrade = new NotifyList<string>();

	// Token: 0x04000D68 RID: 3432
	private NotifyList<bool> equipmentSlotted = new NotifyList<bool>
	{
		false,
		false,
		false
	};

	// Token: 0x04000D69 RID: 3433
	private NotifyList<ForgeEquipmentUpgradeIngredientEntry> ingredients = new NotifyList<ForgeEquipmentUpgradeIngredientEntry>();

	// Token: 0x04000D6A RID: 3434
	private List<int> slots = new List<int>
	{
		0,
		1,
		2
	};

	// Token: 0x04000D6B RID: 3435
	private int currentSlot;

	// Token: 0x04000D6C RID: 3436
	private bool showIngredients;

	// Token: 0x04000D6D RID: 3437
	private ICommand selectSlotCommand;

	// Token: 0x04000D6E RID: 3438
	private ICommand upgradeEquipmentCommand;
}
