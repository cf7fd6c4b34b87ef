/*
 * Runs the equipment upgrade panel. A target piece arrives through Initialize, and the player
 * fills three slots with unequipped pieces at the target's current level. These are sent with the
 * target and TargetQuality to the crafting service. Setting TargetEquipment derives the quality
 * values, clears the slots and rebuilds the ingredient list. SelectEquipment moves counts between
 * the ingredient list and the current slot, then advances the cursor. The upgrade command is
 * enabled only when every slot is filled, and it closes the panel when the request finishes.
 */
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

public class ForgeEquipmentUpgrade : PanelView, IInitializable
{
	public void Initialize(object arg, object panelType)
	{
		// The argument must be an EquipmentModelEntry. Assigning it first sets TargetQuality,
		// which UpdatePropertyStrings below needs.
		this.TargetEquipment = (EquipmentModelEntry)arg;
		Recipe recipe;
		// Without a recipe for the target's static DID, RecipeEntry stays as it was and no
		// property strings are built.
		if (StaticDataProvider.Get<RecipeTable>().TryGet(this.TargetEquipment.EquipmentStaticData.DID, out recipe))
		{
			this.RecipeEntry = new ForgeRecipeEntry();
			this.RecipeEntry.ItemData = StaticDataProvider.Get<ItemTable>().Get((long)recipe.DID);
			this.RecipeEntry.RecipeData = recipe;
			this.UpdatePropertyStrings();
		}
	}

	private void OnEnable()
	{
		if (this.TargetEquipment != null)
		{
			this.UpdateIngredients();
			base.RaisePropertyChanged("RecipeEntry");
			// Each time the panel opens, the ingredients are reread and the cursor goes back to
			// the first slot.
			this.CurrentSlot = 0;
		}
	}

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

	public EquipmentModelEntry TargetEquipment
	{
		get
		{
			return this.targetEquipment;
		}
		set
		{
			this.SetProperty<EquipmentModelEntry>(ref this.targetEquipment, value, "TargetEquipment");
			// Target quality is one above the current level and the ring value one below, so level
			// 2 gives 3 and 1.
			this.TargetQuality = this.TargetEquipment.Level + 1;
			this.CurrentLevelForQualityRing = this.TargetEquipment.Level - 1;
			this.UpdateSlots();
			this.UpdateIngredients();
			base.RaisePropertyChanged("CurrentQualityString");
			this.UpgradeEquipmentCommand.SafeUpdate();
		}
	}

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

	private void UpdatePropertyStrings()
	{
		this.FormattedPropertyValuesAfterUpgrade.Clear();
		for (int i = 0; i < this.RecipeEntry.Properties.Count; i++)
		{
			if (this.RecipeEntry.Properties[i] != null)
			{
				// The per-quality strings are indexed from zero, so TargetQuality 3 reads row 2.
				// Column i matches the property index, and null properties are skipped.
				this.FormattedPropertyValuesAfterUpgrade.Add(this.RecipeEntry.FormattedPropertyValuesPerQuality[this.TargetQuality - 1][i]);
			}
		}
	}

	public string CurrentQualityString
	{
		get
		{
			// Names the current quality from level minus one, so level 2 reads
			// EQUIPMENT_QUALITY_1.
			return LocalizationService.Current.Get(string.Format("EQUIPMENT_QUALITY_{0}", this.TargetEquipment.Level - 1), true);
		}
	}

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

	public List<int> Slots
	{
		get
		{
			return this.slots;
		}
	}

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

	private void UpdateSlots()
	{
		if (this.SlottedEquipmentEntries == null)
		{
			// Three slots are created once, matching the three EquipmentSlotted flags and the
			// three Slots indices.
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
			this.EquipmentSlotted[i] = false;
			base.RaisePropertyChanged("SlottedEquipmentEntries");
		}
		base.RaisePropertyChanged("EquipmentSlotted");
	}

	private void UpdateIngredients()
	{
		this.Ingredients.Clear();
		EquipmentModel equipmentModel = ServiceProvider.Current.GetRequiredService<EquipmentModel>();
		equipmentModel.RefreshEquipment();
		// The equipment model is refreshed first so the candidates reflect the current inventory.
		// A missing castle level is read as 0.
		List<EquipmentModelEntry> entriesForLevel = equipmentModel.GetEntriesForLevel(this.TargetEquipment.EquipmentStaticData.RequiredCastleLevel.GetValueOrDefault());
		for (int i = 0; i < entriesForLevel.Count; i++)
		{
			int countAdjustment = 0;
			if (!entriesForLevel[i].Equipped)
			{
				// Only unequipped pieces at the target's own level qualify, since TargetQuality -
				// 1 equals that level.
				if (entriesForLevel[i].Level == this.TargetQuality - 1)
				{
					if (entriesForLevel[i].EquipmentDID == this.TargetEquipment.EquipmentDID)
					{
						// One copy of the target's own kind is the target itself. A single copy is
						// therefore skipped, and a larger stack is offered with a count one lower.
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

	public void SelectEquipment(ForgeEquipmentUpgradeIngredientEntry entry)
	{
		ForgeEquipmentUpgradeSlot forgeEquipmentUpgradeSlot = this.SlottedEquipmentEntries[this.CurrentSlot];
		// The chosen entry gives up one count and leaves the list when it reaches zero.
		entry.Count--;
		if (entry.Count == 0)
		{
			this.Ingredients.Remove(entry);
		}
		if (forgeEquipmentUpgradeSlot.Equipment != null)
		{
			forgeEquipmentUpgradeSlot.Equipment.Count++;
			// A piece already in the slot gets one count back. Reaching 1 means it had been
			// removed at zero, so it is added back to the list.
			if (forgeEquipmentUpgradeSlot.Equipment.Count == 1)
			{
				this.Ingredients.Add(forgeEquipmentUpgradeSlot.Equipment);
			}
		}
		forgeEquipmentUpgradeSlot.Equipment = entry;
		this.EquipmentSlotted[this.CurrentSlot] = true;
		base.RaisePropertyChanged("SlottedEquipmentEntries");
		this.UpgradeEquipmentCommand.SafeUpdate();
		// The cursor then moves to the next slot and wraps, so slot 2 goes to 0.
		this.CurrentSlot = (this.CurrentSlot + 1) % this.Slots.Count;
	}

	public ICommand SelectSlotCommand
	{
		get
		{
			if (this.selectSlotCommand == null)
			{
				this.selectSlotCommand = new RelayCommand(delegate(object arg)
				{
					// The command parameter must be a boxed int slot index.
					this.SelectSlot((int)arg);
				});
			}
			return this.selectSlotCommand;
		}
	}

	private void SelectSlot(int slot)
	{
		this.CurrentSlot = slot;
	}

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

	private IPromise UpgradeEquipment()
	{
		CraftingService craftingService = ServiceProvider.Current.GetRequiredService<CraftingService>();
		IUnityTaskScheduler unityTaskScheduler = ServiceProvider.Current.GetRequiredService<IUnityTaskScheduler>();
		LocalizationService current = LocalizationService.Current;
		// The message is built before the request, from the level at that moment: the old quality
		// name, the item name, then the new quality name.
		string successMsg = string.Format(current.Get("EQUIPMENT_FORGE_UPGRADESUCCESS", true), new object[]
		{
			current.Get(string.Format("EQUIPMENT_QUALITY_{0}", this.TargetEquipment.Level - 1), true),
			this.TargetEquipment.LocalizedName,
			current.Get(string.Format("EQUIPMENT_QUALITY_{0}", this.TargetEquipment.Level), true)
		});
		// The reused DID list is rebuilt in slot order. The command's can-execute check means
		// every slot holds a piece by this point.
		this.slottedDIDs.Clear();
		for (int i = 0; i < this.SlottedEquipmentEntries.Count; i++)
		{
			this.slottedDIDs.Add(this.SlottedEquipmentEntries[i].Equipment.Equipment.EquipmentDID);
		}
		return craftingService.SynthesizeEquipmentDeferred(this.TargetEquipment.EquipmentDID, this.slottedDIDs, this.TargetQuality).Then(unityTaskScheduler, delegate(InventoryResponse inventoryResponse)
		{
			DialogUtils.CreateCookie(LocalizationService.Current.Get("EQUIPMENT_FORGE_UPGRADENOTIFICATION_TITLE", true), successMsg, DialogUtils.CookieType.MED, string.Empty);
			InventoryCache inventoryCache = ServiceProvider.Current.GetRequiredService<InventoryCache>();
			inventoryCache.UpdateInventory(inventoryResponse, InventoryUpdateType.Absolute);
		}).Catch(delegate(Exception exc)
		{
			// Failures are logged and passed to the common error handler.
			Debug.LogError(string.Format("Failed to upgrade equipment [{0}] to [{1}]! Error: [{2}]", this.TargetEquipment.LocalizedName, this.TargetQuality, exc));
			CommonErrorHandler.Handle(exc);
		}).Always(delegate(Exception ex)
		{
			// The panel is popped whether the request succeeded or failed.
			ServiceProvider.Current.GetRequiredService<PanelViewService>().PanelViewStack.PopPanel();
		});
	}

	private bool CanUpgradeEquipment()
	{
		// Returns true only when every slot holds a piece. SelectEquipment and the TargetEquipment
		// setter call SafeUpdate after changing the slots.
		for (int i = 0; i < this.SlottedEquipmentEntries.Count; i++)
		{
			if (this.SlottedEquipmentEntries[i].Equipment == null)
			{
				return false;
			}
		}
		return true;
	}

	private List<DataID> slottedDIDs = new List<DataID>();

	private ForgeRecipeEntry recipeEntry;

	private EquipmentModelEntry targetEquipment;

	private int targetQuality;

	private int currentLevelForQualityRing;

	private NotifyList<ForgeEquipmentUpgradeSlot> slottedEquipmentEntries;

	private NotifyList<string> formattedPropertyValuesAfterUpgrade = new NotifyList<string>();

	private NotifyList<bool> equipmentSlotted = new NotifyList<bool>
	{
		false,
		false,
		false
	};

	private NotifyList<ForgeEquipmentUpgradeIngredientEntry> ingredients = new NotifyList<ForgeEquipmentUpgradeIngredientEntry>();

	/// <summary>
	/// Slot indices whose count wraps the cursor in SelectEquipment.
	/// </summary>
	private List<int> slots = new List<int>
	{
		0,
		1,
		2
	};

	private int currentSlot;

	private bool showIngredients;

	private ICommand selectSlotCommand;

	private ICommand upgradeEquipmentCommand;
}
