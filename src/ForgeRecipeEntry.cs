/*
 * View model for one forge recipe. It turns an item's static property and power data into
 * per-quality display strings, and it checks the player's castle level, materials and equipment
 * against the recipe to set AllRequirementsMet, which in turn picks the button label and drives
 * filtering. ItemData must be assigned before RecipeData, because the RecipeData setter
 * immediately runs UpdateRecipe, which reads ItemData. Two commands push the crafting and details
 * panels with this entry as their data context.
 */
using GameClient;
using GameShared;
using Turbine.ComponentModel;
using Turbine.Unity;
using GameShared.StaticData;
using ServiceClients;
using System;
using System.Collections.Generic;
using Turbine.Collections;
using Turbine.Threading.Deferrable;
using Turbine;
using UnityEngine;
using Turbine.Logging;

public partial class ForgeRecipeEntry : NotificationObject
{
    private Recipe recipeData;
    private Item itemData;
    private List<PropertyAmount> properties;
    /// <summary>
    /// Fixed slot counts for the bound layout: material quantities are padded with nulls to 4 and
    /// properties to 5.
    /// </summary>
    private int RequirementsMaxCount = 4;
    private int PropertiesMaxCount = 5;

    private string localizedName = string.Empty;

    private List<string> formattedPropertyValues = new List<string>();
    /// <summary>
    /// Holds one list per quality tier, sized from the game constant quality count; the ItemData
    /// setter reads the same constant, so its loops line up with this array.
    /// </summary>
    private NotifyList<string>[] formattedPropertyValuesPerQuality = new NotifyList<string>[(int)StaticDataProvider.Get<GameConstantTable>().Get((long)ReservedDataID.GameConstantQualityCount).Value];

    private NotifyList<long> powerPerQuality = new NotifyList<long>();
    public Recipe RecipeData
    {
        get { return recipeData; }
        set
        {
            this.SetProperty(ref recipeData, value);
            UpdateRecipe();
        }
    }

    public Item ItemData
    {
        get { return itemData; }
        set
        {
            this.SetProperty(ref itemData, value);
            // Properties is reused and cleared rather than replaced when the item changes. The
            // setter throws if the modder table, the item or its modder cannot be found.
            if (properties == null)
            {
                properties = new List<PropertyAmount>();
            }
            else
            {
                properties.Clear();
            }
            PropertyModderTable modderTable = StaticDataProvider.Get<PropertyModderTable>();
            if (modderTable == null)
            {
                throw new Exception("Unable to find the PropertyModderTable");
            }

            if (ItemData == null)
            {
                throw new Exception("ItemData is null");
            }
            PropertyModder modder = modderTable.Get(ItemData.DID);
            if (modder == null)
            {
                throw new Exception("Unable to find modder for " + ItemData.DID);
            }

            int qualityCount = (int)StaticDataProvider.Get<GameConstantTable>().Get((long)ReservedDataID.GameConstantQualityCount).Value;
            
            PowerTable powerTable = StaticDataProvider.Get<PowerTable>();
            PowerTableEntry powerEntry = powerTable.Get(ItemData.DID);
            ProgressionTable progressionTable = StaticDataProvider.Get<ProgressionTable>();
            // Power for quality i is the progression value at i, so PowerPerQuality holds one
            // entry per tier in index order.
            IProgression<long> powerProgression = progressionTable.Get<long>(powerEntry.PowerProgression);
            PowerPerQuality = new NotifyList<long>();
            for (int i = 0; i < qualityCount; ++i)
            {
                FormattedPropertyValuesPerQuality[i] = new NotifyList<string>();
                PowerPerQuality.Add(powerProgression.GetValue(i));
            }
            
            List<PropertyModderEntry> propMods = modder.PropMods;
            for (int i = 0; i < propMods.Count; ++i)
            {
                PropertyAmount property = new PropertyAmount();
                // The Properties entry holds the maximum amount, while each tier gets its own
                // level amount as a string.
                property.SetToMaxAmount(propMods[i]);
                Properties.Add(property);
                
                bool percentage = property.PropertyStaticData.Percentage;
                for (int qualityIndex = 0; qualityIndex < qualityCount; ++qualityIndex)
                {
                    PropertyAmount propertyQ = new PropertyAmount();
                    propertyQ.SetToLevelAmount(propMods[i], qualityIndex);
                    // Percentages print with one to three decimals and a percent sign, so 0.125
                    // becomes 12.5%; other values print up to three decimals, so 3.14159 becomes
                    // 3.142.
                    FormattedPropertyValuesPerQuality[qualityIndex].Add(
                        (percentage) ? propertyQ.Amount.ToString("0.0##%") : propertyQ.Amount.ToString("0.###"));
                }

                // The range string pairs the first tier's value with the last tier's value for the
                // same property index i.
                FormattedPropertyValues.Add(string.Format(LocalizationService.Current.Get("EQUIPMENT_FORGE_STATRANGE", true),
                    FormattedPropertyValuesPerQuality[0][i], FormattedPropertyValuesPerQuality[qualityCount - 1][i]));

            }
            // With three property mods, two nulls are appended to reach five slots.
            for (int i = propMods.Count; i < PropertiesMaxCount; ++i)
            {
                Properties.Add(null);
            }
            UpdateLocalizedName();
        }
    }

    /// <summary>
    /// The item's localized name; empty until the item is known.
    /// </summary>
    private void UpdateLocalizedName()
    {
        if (ItemData == null)
        {
            return;
        }
        LocalizedName = LocalizationService.Current.Get(ItemData.Name, true);
    }

    public string LocalizedName
    {
        get
        {
            // An empty name is treated as not yet resolved, so reading it retries the lookup; it
            // stays empty while ItemData is null.
            if (localizedName == string.Empty)
            {
                UpdateLocalizedName();
            }
            return localizedName;
        }
        set { this.SetProperty(ref localizedName, value); }
    }


    public List<PropertyAmount> Properties
    {
        get { return properties; }
        set { this.SetProperty(ref properties, value); }
    }

    public List<string> FormattedPropertyValues
    {
        get { return formattedPropertyValues; }
        set { this.SetProperty(ref formattedPropertyValues, value); }
    }

    public NotifyList<string>[] FormattedPropertyValuesPerQuality
    {
        get { return formattedPropertyValuesPerQuality; }
        set { this.SetProperty(ref formattedPropertyValuesPerQuality, value); }
    }


    public NotifyList<long> PowerPerQuality
    {
        get { return powerPerQuality; }
        set { this.SetProperty(ref powerPerQuality, value); }
    }

    private ICommand selectRecipeCommand;
    public ICommand SelectRecipeCommand
    {
        get
        {
            // Created once on first read and reused afterwards; the command argument is ignored.
            if (selectRecipeCommand == null)
            {
                selectRecipeCommand = new RelayCommand(arg => SelectRecipe());
            }
            return selectRecipeCommand;
        }
    }

    private void SelectRecipe()
    {
        PanelOptions panelOptions = new PanelOptions();
        panelOptions.panelType = PanelType.ForgeCrafting;
        panelOptions.DataContext = this;

        // Pushes the crafting panel with this entry as its data context, so the panel binds to the
        // same recipe state.
        ServiceProvider.Current.GetRequiredService<PanelViewService>().PanelViewStack.PushPanelDeferred(panelOptions);
    }

    private ICommand openInfoCommand;
    public ICommand OpenInfoCommand
    {
        get
        {
            if (openInfoCommand == null)
            {
                openInfoCommand = new RelayCommand(arg => OpenInfo());
            }
            return openInfoCommand;
        }
    }

    private NotifyList<string> materialSprites = new NotifyList<string>();
    private NotifyList<ItemQuantity> materialQuantities = new NotifyList<ItemQuantity>();
    private NotifyList<bool> materialCostsMet = new NotifyList<bool>();
    private bool equipmentCostMet;
    private bool allRequirementsMet;
    private string buttonText;
    private bool hiddenByFilter;

    private void OpenInfo()
    {
        PanelOptions panelOptions = new PanelOptions();
        panelOptions.panelType = PanelType.ForgeRecipeEntryDetails;
        panelOptions.DataContext = this;

        ServiceProvider.Current.GetRequiredService<PanelViewService>().PanelViewStack.PushPanelDeferred(panelOptions);
    }

    public NotifyList<string> MaterialSprites
    {
        get { return materialSprites; }
        set { this.SetProperty(ref materialSprites, value); }
    }

    public NotifyList<ItemQuantity> MaterialQuantities
    {
        get { return materialQuantities; }
        set { this.SetProperty(ref materialQuantities, value); }
    }

    public NotifyList<bool> MaterialCostsMet
    {
        get { return materialCostsMet; }
        set { this.SetProperty(ref materialCostsMet, value); }
    }

    public bool EquipmentCostMet
    {
        get { return equipmentCostMet; }
        set { this.SetProperty(ref equipmentCostMet, value); }
    }

    public bool AllRequirementsMet
    {
        get { return allRequirementsMet; }
        set
        {
            this.SetProperty(ref allRequirementsMet, value);
            // Every write also refreshes ButtonText: the forge label when requirements are met,
            // otherwise the view label.
            if (value == true)
            {
                ButtonText = LocalizationService.Current.Get("EQUIPMENT_FORGE_BUTTON", true);
            }
            else
            {
                ButtonText = LocalizationService.Current.Get("EQUIPMENT_FORGE_VIEW", true);
            }
        }
    }

    public string ButtonText
    {
        get { return buttonText; }
        set { this.SetProperty(ref buttonText, value); }
    }

    public bool HiddenByFilter
    {
        get { return hiddenByFilter; }
        set { this.SetProperty(ref hiddenByFilter, value); }
    }
    

    private void UpdateRecipe()
    {
        // The three material lists are parallel, indexed by material slot, and are rebuilt from
        // scratch each time the recipe is set.
        MaterialQuantities.Clear();
        MaterialSprites.Clear();
        MaterialCostsMet.Clear();

        int? reqCastleLevel = ItemData.RequiredCastleLevel;
        // This first check sets the baseline, and every later check can only lower
        // AllRequirementsMet to false, so it must run first. A missing required castle level also
        // counts as unmet.
        if (!reqCastleLevel.HasValue || ServiceProvider.Current.GetRequiredService<BuildingModel>().CurrentCastleLevel < reqCastleLevel)
        {
            AllRequirementsMet = false;
        }
        else
        {
            AllRequirementsMet = true;
        }

        for (int i = 0; i < RecipeData.Materials.Count; ++i)
        {
            MaterialQuantities.Add(RecipeData.Materials[i]);

            Item itemDataForSlot = StaticDataProvider.Get<ItemTable>().Get(RecipeData.Materials[i].Item);
            MaterialSprites.Add(itemDataForSlot.Sprite);

            MaterialCostsMet.Add(false);

            MaterialModelEntry[] materialModelEntryList = ServiceProvider.Current.GetRequiredService<MaterialModel>().GetOrCreateMaterialList(RecipeData.Materials[i].Item);
            for (int j = 0; j < materialModelEntryList.Length; ++j)
            {
                // A material is met if any stored entry for that item has at least the required
                // quantity. Needing 5 with entries of 3 and 7 is met by the 7.
                if (materialModelEntryList[j].Quantity >= materialQuantities[i].Quantity)
                {
                    MaterialCostsMet[i] = true;
                    break;
                }
            }

            if (MaterialCostsMet[i] == false)
            {
                AllRequirementsMet = false;
            }
            UpdateLocalizedName();
        }

        // Equipment is checked only for recipes with a positive required level; otherwise
        // EquipmentCostMet keeps its previous value.
        if (RecipeData.RequiredEquipmentLevel > 0)
        {
            UpdateEquipmentRequirementMet();
        }

        // The required castle level is also compared against the experience model's display level,
        // so both must be high enough.
        if (ItemData.RequiredCastleLevel.HasValue && ItemData.RequiredCastleLevel.Value > 
            ServiceProvider.Current.GetRequiredService<ExperienceModel>().DisplayXP.Level)
        {
            AllRequirementsMet = false;
        }


        // Only MaterialQuantities is padded; the sprite and cost-met lists keep one entry per real
        // material.
        for (int i = RecipeData.Materials.Count; i < RequirementsMaxCount; ++i)
        {
            MaterialQuantities.Add(null);
        }

    }

    private void UpdateEquipmentRequirementMet()
    {
        // Assumed met until the scan finds no suitable piece. An entry qualifies when it is
        // non-null, unequipped and has a required lord level at or above the recipe's level, and
        // the first match returns early.
        EquipmentCostMet = true;

        NotifyList<EquipmentModelEntry> equipmentList = ServiceProvider.Current.GetRequiredService<EquipmentModel>().EquipmentList;
        foreach (EquipmentModelEntry item in equipmentList)
        {
            if (item == null)
                continue;
            int? lordLevel = item.EquipmentStaticData.RequiredLordLevel;
            if (lordLevel == null || lordLevel < RecipeData.RequiredEquipmentLevel || item.Equipped)
                continue;
            else
            {
                return;
            }
        }
        // Reached only when no entry qualified, so both flags drop to false.
        EquipmentCostMet = false;
        AllRequirementsMet = false;
    }

    public void UpdateFiltering(ForgeEquipmentManager.FilterType filter)
    {
        // ShowCraftable hides entries whose requirements are unmet, and any other filter shows
        // everything. The result reflects AllRequirementsMet as of the last UpdateRecipe.
        switch (filter)
        {
            case ForgeEquipmentManager.FilterType.ShowCraftable:
                HiddenByFilter = !AllRequirementsMet;
                break;
            default:
                HiddenByFilter = false;
                break;
        }
    }
}
