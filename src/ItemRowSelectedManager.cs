/*
 * Unity component behind the detail row of a selected inventory item. It chooses a use quantity,
 * shows the total amount gained and runs the use command. Setting FocusItem resets the quantity to
 * 1, refreshes the text and slider, and updates the command's can-execute state. The use command
 * is blocked while a use is in flight, and when the item's building requirement isn't met.
 */
using Turbine.ComponentModel;
using Turbine.Unity;
using UnityEngine;
using GameClient;
using Turbine.Threading.Deferrable;
using System;
using GameShared;

public class ItemRowSelectedManager : NotificationMonoBehaviour
{
    private ItemModelEntry focusItem;

    /// <summary>
    /// Set false when a use starts and true once its promise settles, so repeated taps can't start
    /// overlapping uses.
    /// </summary>
    private bool canTapUseButton = true;

    public ItemRowSelectedManager()
    {

    }

    public ItemModelEntry FocusItem
    {
        get { return focusItem; }
        set
        {
            // A null focus is stored without the refresh, because the refresh helpers read
            // FocusItem's static data.
            if (SetProperty(ref focusItem, value) && null != value)
            {
                Quantity = 1;
                UpdateObtainedText();
                UpdateDisplaySlider();
                UseItemCommand.SafeUpdate();
            }
        }
    }

    private int quantity;
    public int Quantity
    {
        get { return quantity; }
        set
        {
            int clampedValue = value;
            // Clamped between MinQuantity and MaxQuantity. For example, with a maximum of 5, an
            // input of 8 becomes 5 and an input of 0 becomes 1.
            clampedValue = (int)Mathf.Clamp(clampedValue, MinQuantity, MaxQuantity);

            if (SetProperty(ref quantity, clampedValue))
            {
                UpdateObtainedText();
            }
            else
            {
                // When clamping leaves the stored value unchanged, the notice is still raised so a
                // bound control snaps back. For example, a quantity of 5 with maximum 5 and input
                // 9 clamps to 5 and re-notifies.
                RaisePropertyChanged("Quantity");
            }
        }
    }

    private int maxQuantity;
    public int MaxQuantity
    {
        get { return maxQuantity; }
        set
        {
            SetProperty(ref maxQuantity, value);
            // The slider is re-evaluated against the new maximum, and the quantity is reset to 1.
            UpdateDisplaySlider();
            Quantity = 1;
        }
    }

    /// <summary>
    /// A float, because it is passed straight into Mathf.Clamp.
    /// </summary>
    private float minQuantity = 1f;
    public float MinQuantity
    {
        get { return minQuantity; }
        set { SetProperty(ref minQuantity, value); }
    }

    private string obtainString;
    public string ObtainString
    {
        get { return obtainString; }
        set { SetProperty(ref obtainString, value); }
    }

    private string obtainedText;
    public string ObtainedText
    {
        get { return obtainedText; }
        set { SetProperty(ref obtainedText, value); }
    }

    private bool displaySlider;
    public bool DisplaySlider
    {
        get { return displaySlider; }
        set { SetProperty(ref displaySlider, value); }
    }

    private void UpdateDisplaySlider()
    {
        // The slider is shown only for items that are usable from inventory, have more than one
        // available and don't enforce single use.
        DisplaySlider = null != FocusItem && FocusItem.UsableFromInventory && 1 < MaxQuantity && !FocusItem.ItemStaticData.SingleUseEnforced;
    }

    private void UpdateObtainedText()
    {
        if (null != FocusItem.ItemStaticData.ItemGained)
        {
            // The gain per use is multiplied by Quantity. For example, 10 gained per use with a
            // quantity of 3 fills the format with 30.
            ObtainedText = string.Format(obtainString, (FocusItem.ItemStaticData.ItemGained.Quantity * Quantity));
        }
        else
        {
            ObtainedText = string.Empty;
        }
    }

    private ICommand useItemCommand;
    public ICommand UseItemCommand
    {
        get
        {
            if (null == useItemCommand)
            {
                useItemCommand = new PromiseCommand((object arg) =>
                {
                    return TryUseItem();
                }, (object arg) =>
                {
                    return CanUseItem();
                });
            }

            return useItemCommand;
        }
    }

    private bool CanUseItem()
    {
        if (!canTapUseButton)
        {
            return false;
        }

        // The building requirement only applies when the item names a building and a nonzero
        // level.
        if (ItemHasRequirement() && !PlayerHasFulfilledRequirement())
        {
            return false;
        }

        return true;
    }

    private bool PlayerHasFulfilledRequirement()
    {
        var buildingEntry = GameClient.BuildingModel.Current.BuildingEntryForDID(DataID.GetOrCreate(FocusItem.ItemStaticData.RequiredBuilding));
        // A missing building entry counts as unmet, while a level equal to the requirement passes.
        return null != buildingEntry && !(buildingEntry.Level < FocusItem.ItemStaticData.RequiredBuildingLevel);
    }

    private bool ItemHasRequirement()
    {
        return !string.IsNullOrEmpty(FocusItem.ItemStaticData.RequiredBuilding) && 0 != FocusItem.ItemStaticData.RequiredBuildingLevel;
    }

    private IPromise TryUseItem()
    {
        canTapUseButton = false;
        return FocusItem.TryUseItem(Quantity)
            .Always((Exception exc) => canTapUseButton = true);
    }

    private void Awake()
    {
        canTapUseButton = true;
        // The localized format string is loaded in Awake, before UpdateObtainedText formats with
        // it.
        ObtainString = LocalizationService.Current.Get("ITEM_TOTAL", true);
    }
}
