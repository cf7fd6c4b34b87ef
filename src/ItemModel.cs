/*
 * Wraps inventory items as change-notifying UI entries. Factory methods choose ItemModelBoostEntry
 * for items whose static data grants a boost and a plain ItemModelEntry otherwise. Setting DID
 * loads static data and derives validity, usability and a short magnitude label. Using an item is
 * a two-step chain. TryUseItem gates on confirmation dialogs, and dismissing one fails the promise
 * with OperationCanceledException. UseItem then sends the item type's use request and queues a
 * usage notification. Entries sort by SortPriority, with invalid ones last.
 */
using System;
using System.Collections.Generic;
using GameClient;
using GameShared;
using GameShared.Error;
using Turbine.ComponentModel;
using Turbine.Logging;
using Turbine.Threading.Deferrable;

/// <summary>
/// Adds boost-specific checks in front of the base use flow; Generate creates it whenever the item
/// grants a boost.
/// </summary>
public class ItemModelBoostEntry : ItemModelEntry
{
    public ItemModelBoostEntry(DataID itemDID, long itemID, long count, ulong updateStamp)
        : base(itemDID, itemID, count, updateStamp)
    {
    }

    public override IPromise TryUseItem(long quantity)
    {
        var boostStaticData = StaticDataProvider.Get<BoostTable>().Get((long)ItemStaticData.BoostGranted);
       
        // A boost marked incompatible with seats of power is refused while the player owns one,
        // and the returned promise fails only after the info dialog is dismissed.
        if (boostStaticData.SoPIncompatible)
        {
            var allegiance = GameClient.Allegiance.AllegianceModel.Current.MyAllegiance;
            var sop = allegiance.GetPlayerOwnedSeatOfPower(PlayerModel.Current.MyPlayer.PlayerId);
            if (sop != null)
            {
                var deferred = new Deferred();
                var content = LocalizationService.Current.Get("BOOST_INCOMPAT_SEATOFPOWER");
                DialogUtils.InfoDialog(content, () =>
                {
                    deferred.Fail(new OperationCanceledException());
                });
                return deferred.Promise;                  
            }
        }
        // Using a SetBoostTime item while a boost of that type is active asks for confirmation
        // first. Confirming runs base.TryUseItem, which can show a second confirmation when
        // UseConfirmed is also set.
        if (ItemStaticData.ItemType == "SetBoostTime" && BoostModel.Current.HasAnyOfType(ItemStaticData.BoostGranted))
        {
            var deferred = new Deferred();
            var content = string.Format(LocalizationService.Current.Get("BOOST_USE_REPLACE_CONFIRM"), LocalizationService.Current.Get(ItemStaticData.Name));
            DialogUtils.ConfirmDialog(content, null, null, LocalizationService.Current.Get(ItemStaticData.Name), LocalizationService.Current.Get("BUTTON_USE"), null, null,
            () =>
            {
                deferred.WaitFor(() => base.TryUseItem(quantity));
            },
            () =>
            {
                deferred.Fail(new OperationCanceledException());
            }, PanelType.ConfirmDialog);
            return deferred.Promise;
        }

        return base.TryUseItem(quantity);
    }
}

public class ItemModelEntry : NotificationObject, IComparable<ItemModelEntry>
{
    /// <summary>
    /// Backing field shared by both Quantity and quantity.
    /// </summary>
    private long quant = 0;

    private string magnitude = string.Empty;
    private bool isNew = false;
    /// <summary>
    /// Starts true so an entry whose DID was never set reads as invalid.
    /// </summary>
    private bool isInvalid = true;

    private long id;
    private DataID did;
    private bool usableFromInventory;
    private Item itemStaticData;

    private bool isCurrentSelection = false;
    private ICommand selectItemEntryCommand;

    protected ItemModelEntry()
    {
    }

    protected ItemModelEntry(DataID itemDID, long itemID, long count, ulong updateStamp)
    {
        DID = itemDID;
        ID = itemID;
        Quantity = count;
        ItemStamp = updateStamp;
    }

    public static ItemModelEntry FromDataID(DataID itemDID, long itemID, long quantity, ulong updateStamp)
    {
        return Generate(itemDID, itemID, quantity, updateStamp);
    }

    /// <summary>
    /// Generate leaves ItemStamp at 0, so the stamp check that follows does not reject an item
    /// stamped 0 or higher. DID is assigned in Generate and again inside
    /// InitializeFromInventoryItem.
    /// </summary>
    public static ItemModelEntry FromInventoryItem(InventoryItem item)
    {
        var entry = Generate(DataID.GetOrCreate(item.item_def));
        entry.InitializeFromInventoryItem(item);
        return entry;
    }

    /// <summary>
    /// BoostGranted other than DataID.Invalid yields ItemModelBoostEntry, so its TryUseItem
    /// override applies to every boost-granting item.
    /// </summary>
    private static ItemModelEntry Generate(DataID itemDID, long itemID = 0, long quantity = 0, ulong updateStamp = 0)
    {
        var itemDefinitionTable = StaticDataProvider.Get<ItemTable>();
        var item = itemDefinitionTable.Get((long)itemDID);
        if (item.BoostGranted != DataID.Invalid)
        {
            return new ItemModelBoostEntry(itemDID, itemID, quantity, updateStamp);
        }
        else
        {
            return new ItemModelEntry(itemDID, itemID, quantity, updateStamp);
        }
    }

    public void InitializeFromInventoryItem(InventoryItem item)
    {
        // Equal stamps still apply: an entry at stamp 7 accepts an update stamped 7 but ignores
        // one stamped 6.
        if (item.update_stamp < ItemStamp)
            return; // Bail out if this isn't a more recent inventory item update

        DID = DataIDService.Current.GetDataIDByID(item.item_def);
        ID = item.id;
        Quantity = item.quantity;
        ItemStamp = item.update_stamp;
    }

    public long Quantity
    {
        get { return quant; }

        set
        {
            // SetProperty raises only Quantity; the alias, Owned and TextQuantity are raised by
            // hand. These raises happen even when the value did not change.
            SetProperty(ref quant, value);
            RaisePropertyChanged("quantity");
            RaisePropertyChanged("Owned");

            // text quantity uses the Quantity property, so when it changes, TextQuantity should be updated
            RaisePropertyChanged("TextQuantity");
        }
    }
    
    /// <summary>
    /// Lowercase alias over the same field; it notifies Quantity and Owned but, unlike Quantity,
    /// not TextQuantity.
    /// </summary>
    public long quantity
    {
        get { return quant; }

        set
        {
            SetProperty(ref quant, value);
            RaisePropertyChanged("Quantity");
            RaisePropertyChanged("Owned");
        }
    }

    public bool Owned
    {
        // Both names read quant, so this is simply a count above zero; zero or negative counts
        // mean not owned.
        get { return ( Quantity > 0 || quantity > 0 ); }
    }

    public string TextQuantity
    {
        get
        {
            // The localized QUANTITY string is used as a format string with the count as {0}.
            return string.Format(LocalizationService.Current.Get("QUANTITY"), Quantity);
        }
    }

    public bool IsNew
    {
        get { return isNew; }
        set { SetProperty(ref isNew, value); }
    }

    public string Magnitude
    {
        get { return magnitude; }
        set { SetProperty(ref magnitude, value); }
    }

    public long ID
    {
        get { return id; }
        set { SetProperty(ref id, value); }
    }

    public DataID DID
    {
        get { return did; }
        set
        {
            // Derived fields are refreshed only when DID actually changes; assigning the same DID
            // again does nothing.
            if (SetProperty(ref did, value))
            {
                IsInvalid = (DataID.Invalid == DID);
                if (DataID.Invalid != DID)
                {
                    ItemStaticData = StaticDataProvider.Get<ItemTable>().Get((long)DID);
                    if (null != ItemStaticData)
                    {
                        // Usable from inventory exactly when the item type is a UsableItem, the
                        // same test UseItem applies before sending a request.
                        UsableFromInventory = null == ItemStaticData.GetItemType<ItemType>() as UsableItem ? false : true;
                    }
                    SetMagnitude();
                }
            }
        }
    }

    public bool UsableFromInventory
    {
        get { return usableFromInventory; }
        set { SetProperty(ref usableFromInventory, value); }
    }

    public Item ItemStaticData
    {
        get { return itemStaticData; }
        set { SetProperty(ref itemStaticData, value); }
    }

    /// <summary>
    /// Stamp of the last applied server update; InitializeFromInventoryItem ignores items with a
    /// lower stamp.
    /// </summary>
    public ulong ItemStamp
    {
        get;
        set;
    }

    public int RowNumber
    {
        get;
        set;
    }

    public bool IsInvalid
    {
        get { return isInvalid; }
        set { SetProperty(ref isInvalid, value); }
    }

    public bool IsCurrentSelection
    {
        get { return isCurrentSelection; }
        set { SetProperty(ref isCurrentSelection, value); }
    }

    public ICommand SelectItemEntryCommand
    {
        get
        {
            if (selectItemEntryCommand == null)
            {
                selectItemEntryCommand = new RelayCommand((arg) => { SelectItemEntry(); });
            }
            return selectItemEntryCommand;
        }
    }

    private void SelectItemEntry()
    {
        // Entries without a valid DID cannot be selected. Selection clears the new flag, then
        // ItemModel recounts new items.
        if (DataID.Invalid != DID)
        {
            IsNew = false;
            ItemModel.Current.SelectItemEntry(this);
            ItemModel.Current.UpdateNewCount();
        }
    }

    /// <summary>
    /// Builds the short label shown with the item: a duration for boosts and speedups, otherwise
    /// the granted resource amount, else empty.
    /// </summary>
    private void SetMagnitude()
    {
        int magnitudeInSeconds = 0;

        if (ItemStaticData.BoostDuration != 0)
            magnitudeInSeconds = ItemStaticData.BoostDuration;

        // SpeedupAmount wins when both are set, because it is checked second.
        if (ItemStaticData.SpeedupAmount != 0)
            magnitudeInSeconds = ItemStaticData.SpeedupAmount;

        if (magnitudeInSeconds != 0)
        {
            // seconds -> minutes -> hours -> days
            float mins = magnitudeInSeconds/60;
            // mins comes from integer division, so 90 seconds gives 1 minute. For example, 1800 s
            // gives 30 minutes and 0.5 hours, label "30m"; 5400 s gives 1.5 hours, "1.5h"; 172800
            // s gives 2 days, "2d".
            float hours = mins/60.0f;
            if (hours < 1)
            {
                Magnitude = string.Format("{0}m", mins);
            }
            else
            {
                float days = hours/24.0f;
                if (days < 1)
                {
                    Magnitude = string.Format("{0}h", hours);
                }
                else
                {
                    Magnitude = string.Format("{0}d", days);
                }
            }
        }
        else
        {
            // If the item doesn't have a boost duration or a speedup amount in it's item definition
            // then we check to see if there are granted resources for this item so we can show how much
            // resource is in this item.
            if (ItemStaticData.ItemGained != null && ItemStaticData.ItemGained.Quantity != 0)
            {
                // Whole-number thresholds with the remainder dropped: 999 shows "999", 2500 gives
                // "2K", and 3,400,000 gives 3400 thousands and 3 millions, "3M".
                long res = ItemStaticData.ItemGained.Quantity;
                
                // raw -> K -> Mil
                long Kils = res/1000;
                if (Kils < 1 )
                {
                    Magnitude = string.Format("{0}", res);
                }
                else
                {
                    long Mils = Kils / 1000;
                    if( Mils < 1)
                    {
                        Magnitude = string.Format("{0}K", Kils);
                    }
                    else
                    {
                        Magnitude = string.Format("{0}M", Mils);
                    }
                }
            }
            else
            {
                Magnitude = string.Empty;
            }
        }
    }

    /// <summary>
    /// Virtual so ItemModelBoostEntry can add checks before this flow. With UseConfirmed set,
    /// UseItem starts only after the user confirms, and declining fails the returned promise with
    /// OperationCanceledException. Otherwise UseItem starts at once and is tied to the same
    /// deferred that callers hold.
    /// </summary>
    public virtual IPromise TryUseItem(long quantity)
    {
        var deferred = new Deferred();

        if (ItemStaticData.UseConfirmed)
        {
            var itemName = string.Format(LocalizationService.Current.Get("ITEM_USE_CONFIRM"), LocalizationService.Current.Get(ItemStaticData.Name));
            DialogUtils.ConfirmDialog(itemName, null, null, LocalizationService.Current.Get(ItemStaticData.Name), LocalizationService.Current.Get("BUTTON_USE"), null, null,
            () =>
                {
                    deferred.WaitFor(() => UseItem(quantity));
                },
            () =>
                {
                    deferred.Fail(new OperationCanceledException());
                }, PanelType.ConfirmDialog);
            return deferred.Promise;
        }
        
        deferred.WaitFor(() => UseItem(quantity));

        return deferred.Promise;
    }

    public IPromise UseItem(long quantity)
    {
        var deferred = new Deferred();
        // An ID of 0 is rejected before any request is sent: the error is logged and the returned
        // promise fails.
        if (ID == 0)
        {
            var ex = new Exception(string.Format("Item ID has value of zero. Unable to use item {0}", DID.Name));
            LogManager.GetLogger<ItemModelEntry>().Error("{0}", ex);
            deferred.Fail(ex);
            return deferred.Promise;
        }

        var usableItem = itemStaticData.GetItemType<ItemType>() as UsableItem;
        if (null != usableItem)
        {
            // On this path the chained promise from UseItemDeferred is returned, not the local
            // deferred. Success queues a notification naming the item and quantity. Errors go
            // first to the exception's own TryHandle, and CommonErrorHandler is used only when
            // that returns false.
            return usableItem.UseItemDeferred(itemStaticData.DID, ID, quantity).Then(() =>
                {
                    // Queue up an informational notification box with information about what
                    // item was consumed and how many
                    PanelViewService.Current.NotificationQueue.EnqueueNotificationModel(new ItemUsedNotificationModel(itemStaticData, quantity), 0);
                }).Catch(exc => 
                {
                    if (!exc.TryHandle())
                    {
                        CommonErrorHandler.Handle(exc);
                    }
                });
        }
        else
        {
            var ex = new Exception(string.Format("Tried to use item [{0}] which isn't usable.", DID.Name));
            LogManager.GetLogger<ItemModelEntry>().Error("{0}", ex);
            deferred.Fail(ex);
            return deferred.Promise;
        }
    }
    #region IComparer< ItemModelEntry > Members
    /// <summary>
    /// Valid entries are ordered by ascending SortPriority, so priority 1 sorts before 5. Equal
    /// priorities compare as 0, which leaves their relative order to the sort being used.
    /// </summary>
    public int CompareTo(ItemModelEntry other)
    {
        // Invalid entries sort after all valid ones; two invalid entries compare as equal.
        if( DID.Equals( DataID.Invalid ) )
            return other.DID.Equals( DataID.Invalid ) ? 0 : 1;
        else if( other.DID.Equals( DataID.Invalid ) )
            return -1;
        else if( ItemStaticData.SortPriority < other.ItemStaticData.SortPriority )
            return -1;
        else if( ItemStaticData.SortPriority > other.ItemStaticData.SortPriority )
            return 1;
        else
            return 0;
    }

    #endregion
}
