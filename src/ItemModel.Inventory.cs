using System;
using System.Collections.Generic;
using GameClient;
using GameShared;
using Turbine;
using Turbine.Collections;
using Turbine.ComponentModel;
using Turbine.Logging;
using Turbine.Threading.Deferrable;

/// <summary>
/// The items the player holds (the item bag of the inventory), one entry per item type, kept up to
/// date from the inventory cache; also the selection and the count of new items of the items panel.
/// </summary>
public class ItemModel : NotificationObject, IInitializeService
{
    private readonly Dictionary<DataID, ItemModelEntry> itemEntries = new Dictionary<DataID, ItemModelEntry>();
    private NotifyList<ItemModelEntry> sortedItemEntries = new NotifyList<ItemModelEntry>();
    private ItemModelEntry selectedItemEntry;
    private int newCount;
    private bool initialized;
    private InventoryCache inventoryCache;

    public ItemModel(InventoryCache inventoryCache, ILogManager logManager)
    {
        this.inventoryCache = inventoryCache;
        Log = logManager.GetLogger<ItemModel>();
    }

    public static ItemModel Current
    {
        get { return ServiceProvider.Current.GetRequiredService<ItemModel>(); }
    }

    private ILogger Log { get; set; }

    /// <summary>
    /// The entries the player holds any of, by the items' sort priority.
    /// </summary>
    public NotifyList<ItemModelEntry> SortedItemEntries
    {
        get { return sortedItemEntries; }
        private set { SetProperty(ref sortedItemEntries, value, "SortedItemEntries"); }
    }

    public ItemModelEntry SelectedItemEntry
    {
        get { return selectedItemEntry; }
        private set { SetProperty(ref selectedItemEntry, value, "SelectedItemEntry"); }
    }

    /// <summary>
    /// How many entries are marked new (their quantity grew since the player last selected them).
    /// </summary>
    public int NewCount
    {
        get { return newCount; }
        private set { SetProperty(ref newCount, value, "NewCount"); }
    }

    public void Initialize()
    {
        UpdateItemsFromCache(inventoryCache.GetItems((long)ReservedDataID.ItemBag));
        inventoryCache.InventoryUpdated += HandleInventoryUpdate;
        initialized = true;
    }

    public ItemModelEntry GetOrCreateItemEntry(DataID itemDID)
    {
        return GetOrCreateItemEntry(itemDID, 0, 0, 0);
    }

    public ItemModelEntry GetOrCreateItemEntry(DataID itemDID, long itemID, long quantity)
    {
        return GetOrCreateItemEntry(itemDID, itemID, quantity, 0);
    }

    /// <summary>
    /// An existing entry is returned as it is; the id, quantity and stamp only fill a new one.
    /// </summary>
    public ItemModelEntry GetOrCreateItemEntry(DataID itemDID, long itemID, long quantity, ulong updateStamp)
    {
        ItemModelEntry entry;
        if (!itemEntries.TryGetValue(itemDID, out entry))
        {
            entry = ItemModelEntry.FromDataID(itemDID, itemID, quantity, updateStamp);
            itemEntries.Add(itemDID, entry);
        }
        return entry;
    }

    public bool TryGetItemEntry(DataID itemDID, out ItemModelEntry entry)
    {
        return itemEntries.TryGetValue(itemDID, out entry);
    }

    public bool HasAnyOfItem(DataID itemDID)
    {
        ItemModelEntry entry;
        return itemEntries.TryGetValue(itemDID, out entry) && entry.Quantity > 0;
    }

    /// <summary>
    /// Whether the player holds at least the cost's quantity of the (non-wallet) item.
    /// </summary>
    public bool CanAfford(ItemQuantity cost)
    {
        ItemModelEntry entry;
        if (!itemEntries.TryGetValue(cost.Item, out entry))
        {
            return cost.Quantity <= 0;
        }
        return entry.Quantity >= cost.Quantity;
    }

    /// <summary>
    /// The gold that makes up for the part of the quantity the player does not hold, priced by the
    /// item's gold conversion (and exponent, as for currencies).
    /// </summary>
    public double ItemToGold(DataID itemDID, double quantity)
    {
        ItemModelEntry entry = GetOrCreateItemEntry(itemDID);
        double shortfall = quantity - entry.Quantity;
        if (shortfall <= 0 || entry.ItemStaticData == null)
        {
            return 0.0;
        }

        double goldConversion = entry.ItemStaticData.GoldConversion;
        double conversionExponent = entry.ItemStaticData.GoldConversionExponent;
        if (conversionExponent <= 0.0)
        {
            return goldConversion * shortfall;
        }
        return goldConversion * Math.Pow(shortfall, conversionExponent);
    }

    /// <summary>
    /// An item's localized name with its level (crafted items and equipment have levels).
    /// </summary>
    public string FormattedNameAndQuality(string name, int level)
    {
        return string.Format("{0}: Level {1}", LocalizationService.Current.Get(name, true), level);
    }

    /// <summary>
    /// Selects the entry and uses one of it, asking first where the item's data requires it.
    /// </summary>
    public void OpenUseDialog(ItemModelEntry entry)
    {
        if (entry == null || entry.Quantity <= 0)
        {
            Log.Warn("Asked to use an item the player does not hold: {0}", entry == null ? "(none)" : entry.DID.Name);
            return;
        }

        SelectItemEntry(entry);
        entry.TryUseItem(1).Catch(exc =>
        {
            if (!(exc is OperationCanceledException))
            {
                Log.Error("Failed to use item {0}: {1}", entry.DID.Name, exc);
            }
        });
    }

    public void SelectItemEntry(ItemModelEntry entry)
    {
        if (SelectedItemEntry != null)
        {
            SelectedItemEntry.IsCurrentSelection = false;
        }
        SelectedItemEntry = entry;
        if (entry != null)
        {
            entry.IsCurrentSelection = true;
        }
    }

    public void UpdateNewCount()
    {
        int count = 0;
        foreach (ItemModelEntry entry in SortedItemEntries)
        {
            if (entry.IsNew)
            {
                ++count;
            }
        }
        NewCount = count;
    }

    private void HandleInventoryUpdate(object sender, InventoryUpdatedEventArgs args)
    {
        if (args.BagType == ReservedDataID.ItemBag)
        {
            UpdateItemsFromCache(args.BagContents);
        }
    }

    private void UpdateItemsFromCache(IList<InventoryItem> items)
    {
        if (items == null)
        {
            return;
        }

        foreach (InventoryItem item in items)
        {
            DataID itemDID = DataIDService.Current.GetDataIDByID(item.item_def);
            ItemModelEntry entry;
            if (!itemEntries.TryGetValue(itemDID, out entry))
            {
                entry = ItemModelEntry.FromInventoryItem(item);
                itemEntries.Add(itemDID, entry);
                // Items that arrive after the first load are new to the player.
                entry.IsNew = initialized && !item.is_deleted && item.quantity > 0;
            }
            else
            {
                long previousQuantity = entry.Quantity;
                entry.InitializeFromInventoryItem(item);
                if (initialized && entry.Quantity > previousQuantity)
                {
                    entry.IsNew = true;
                }
            }

            if (item.is_deleted)
            {
                entry.Quantity = 0;
                entry.IsNew = false;
            }
        }

        RebuildSortedList();
        UpdateNewCount();
    }

    private void RebuildSortedList()
    {
        List<ItemModelEntry> held = new List<ItemModelEntry>();
        foreach (ItemModelEntry entry in itemEntries.Values)
        {
            if (entry.Quantity > 0 && !entry.IsInvalid)
            {
                held.Add(entry);
            }
        }
        held.Sort();

        SortedItemEntries.Clear();
        for (int i = 0; i < held.Count; ++i)
        {
            held[i].RowNumber = i;
            SortedItemEntries.Add(held[i]);
        }
    }
}
