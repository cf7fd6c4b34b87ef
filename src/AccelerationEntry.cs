/*
 * One row in an accelerator list, pairing an owned item with the acceleration model. A one-way
 * binding mirrors the model's SelectedEntry, so each entry knows whether it is the selected one.
 * When selected, an entry works out how many of its item fit the remaining time and scrolls its
 * parent list to itself. The quantity sets the total time saved, and using the entry hands the
 * item id and the amount to the model.
 */
using System;
using System.Collections;
using GameClient;
using Turbine;
using Turbine.Bindings;
using Turbine.ComponentModel;
using Turbine.Resources;
using Turbine.Unity.Styling;
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.Utils;
using System.Collections.Generic;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Tasks;

public class AccelerationEntry : NotificationObject, IListViewItem
{
    private BindingsCollection bindingsCollection;
    public static readonly IBindingTarget SelectedEntryProperty = PropertyBindingTarget.Register<AccelerationEntry>("SelectedEntry");

    public AccelerationEntry()
    {
        bindingsCollection = new BindingsCollection(this);
    }

    private ItemModelEntry itemEntry;
    public ItemModelEntry ItemEntry
    {
        get { return itemEntry; }
        set { SetProperty(ref itemEntry, value);    }
    }

    private BaseAccelerationModel accelerationModel;
    public BaseAccelerationModel AccelerationModel
    {
        get { return accelerationModel; }
        set
        {
            SetProperty(ref accelerationModel, value);

            // Each model assignment builds a binding from the model's SelectedEntry to the
            // write-only SelectedEntry property below.
            BindingBase b = Binding.Create(AccelerationModel, "SelectedEntry", BindingMode.OneWay);
            bindingsCollection.SetBinding(SelectedEntryProperty, b);
        }
    }

    private int quantity;
    public int Quantity
    {
        get { return quantity; }
        set
        {
            // The value is clamped to 0..MaxQuantity, so MaxQuantity must be set first, as
            // UpdateQuantities does. Example: with MaxQuantity 3, a value of 5 becomes 3 and -1
            // becomes 0.
            quantity = Mathf.Clamp(value, 0, MaxQuantity);
            RaisePropertyChanged("Quantity");
            // The total time is the quantity times the item's speedup amount, for example 3 × 300
            // = 900. ItemEntry must already be set.
            TotalTime = Quantity * ItemEntry.ItemStaticData.SpeedupAmount;
            UseAcceleratorCommand.SafeUpdate();
        }
    }

    private int maxQuantity;
    public int MaxQuantity
    {
        get { return this.maxQuantity; }
        set { this.SetProperty(ref this.maxQuantity, value, "MaxQuantity"); }
    }

    private int totalTime;
    public string TotalTimeString
    {
        get 
        { 
            string message = LocalizationService.Current.Get("SPEED_UP_TIME", true);
            return String.Format(message, TimeUtils.GetTimeString(TotalTime));
        }

    }

    public int TotalTime
    {
        get { return totalTime; }
        set 
        { 
            SetProperty(ref totalTime, value);
            RaisePropertyChanged("TotalTimeString");
        }
    }

    public GameClient.ListView ParentListView
    {
        get;
        set;
    }

    public AccelerationEntry SelectedEntry
    {
        set
        {
            // Every entry receives the model's selection through the binding; only the entry that
            // equals it becomes selected, and all the others are set false.
            this.IsSelected = value == this;
        }
    }

    private bool isSelected;
    public bool IsSelected
    {
        get { return this.isSelected; }
        set
        {
            this.SetProperty(ref this.isSelected, value);
            // Only update numbers if this item is selected
            if (this.IsSelected == true)
            {
                // Quantities are recalculated only when the entry becomes selected. The scroll
                // runs as a coroutine so that it can wait for the end of the frame.
                this.UpdateQuantities();
                ServiceProvider.Current.GetRequiredService<IUnityTaskScheduler>().StartCoroutine(this.WaitAndScroll);
            }
        }
    }

    IEnumerator WaitAndScroll()
    {
        yield return new WaitForEndOfFrame();
        ScrollRect scrollRect = ParentListView.gameObject.GetComponent<ScrollRect>();
        // The first entry maps to the top (1) and the last to the bottom (0). Example: index 1 of
        // 5 gives 1 - 1/4 = 0.75. A list with only one entry scrolls to the top.
        float verticalNormalizedScroll = AccelerationModel.Accelerators.Count > 1 ? 1.0f - ((float)AccelerationModel.Accelerators.IndexOf(this)/(float)(AccelerationModel.Accelerators.Count - 1)) : 1.0f;
        scrollRect.normalizedPosition = new Vector2(0.0f, verticalNormalizedScroll);
    }

    [NonSerialized]
    private ICommand selectAcceleratorCommand;
    public ICommand SelectAcceleratorCommand
    {
        get
        {
            if (selectAcceleratorCommand == null)
            {
                selectAcceleratorCommand = new RelayCommand((object arg) =>
                {
                    SelectAccelerator();
                });
            }
            return selectAcceleratorCommand;
        }
    }

    private void SelectAccelerator()
    {
        this.AccelerationModel.SelectAcceleratorEntry(this);
    }

    [NonSerialized]
    private ICommand useAcceleratorCommand;
    public ICommand UseAcceleratorCommand
    {
        get
        {
            if (useAcceleratorCommand == null)
            {
                useAcceleratorCommand = new PromiseCommand((object arg) => 
                {
                    // The command argument must be a boxed int amount, or the cast throws. The
                    // can-execute check allows any nonzero amount.
                    return UseAccelerator((int) arg);
                }, (object arg) => 
                {
                    return CanUseAccelerator((int) arg);
                });
            }
            return useAcceleratorCommand;
        }
    }


    /// <summary>
    /// Uses the accelerator.
    /// </summary>
    private IPromise UseAccelerator(int amount)
    {
        // The base model returns null here; subclasses return the promise for the actual use.
        return this.AccelerationModel.UseAccelerator(this.ItemEntry.DID, amount, this);
    }

    private bool CanUseAccelerator(int amount)
    {
        return 0 != amount;
    }

    public void UpdateQuantities()
    {
        // The number needed is the remaining time divided by the per-item speedup, rounded up.
        // Example: 1000 remaining with 300 per item gives ceil(3.33) = 4. If only 2 are owned, the
        // cap below lowers this to 2, and Quantity is then set to that maximum.
        int numAcceleratorsNeeded = Mathf.CeilToInt((float)AccelerationModel.TimeRemainingForCalculation()/(float)ItemEntry.ItemStaticData.SpeedupAmount);
        
        // Don't show more than the user actually has
        if (ItemEntry.quantity < numAcceleratorsNeeded)
            numAcceleratorsNeeded = (int)ItemEntry.quantity;

        this.MaxQuantity = numAcceleratorsNeeded;
        this.Quantity = this.MaxQuantity;
    }
}
