/*
 * Keeps one entry per equipment slot for the paper-doll view, in step with the selected player's
 * equipped items through a one-way binding. Entries are indexed both by slot data ID and by slot
 * number and are created through the two GetOrCreate methods. Each time the bound list is set, the
 * entry for each list index is refreshed from the item there, and slots left empty lose their
 * equipment model.
 */
using System.Collections.Generic;
using System.Reflection;
using Turbine;
using Turbine.Bindings;
using Turbine.Collections;
using Turbine.ComponentModel;
using GameShared;

public class PaperDollModel : NotificationObject
{
    public static readonly IBindingTarget EquippedItemsProperty = PropertyBindingTarget.Register<PaperDollModel>("EquippedItems", BindingFlags.Instance | BindingFlags.Public);

    private BindingsCollection bindingsCollection;
    private NotifyList<InventoryItem> equippedItems;
    private Dictionary<int, PaperDollModelEntry> slotLookup = new Dictionary<int, PaperDollModelEntry>();
    private Dictionary<DataID, PaperDollModelEntry> paperDoll = new Dictionary<DataID, PaperDollModelEntry>(); 

    public PaperDollModel()
    {
        // Entries are created before the binding is set, so they exist by the time any
        // equipped-item list arrives.
        InitializeDictionary();

        bindingsCollection = new BindingsCollection(this);
        var paperDollBinding = Binding.Create(ServiceProvider.Current.GetRequiredService<GameClient.PlayerModel>(), "SelectedPlayer.EquippedItems", BindingMode.OneWay);
        bindingsCollection.SetBinding(EquippedItemsProperty, paperDollBinding);
    }

    /// <summary>
    /// UpdatePaperDoll runs after every assignment, even when SetProperty sees the same list, so
    /// in-place changes still reach the entries.
    /// </summary>
    public NotifyList<InventoryItem> EquippedItems { get { return equippedItems; } set { SetProperty(ref this.equippedItems, value, "EquippedItems"); UpdatePaperDoll(); } }

     public Dictionary<DataID, PaperDollModelEntry> PaperDoll { get { return paperDoll; } set { SetProperty(ref this.paperDoll, value, "PaperDoll"); } }

    /// <summary>
    /// Finds the doll model by slot number. If it does not exist, creates the doll model for that slot
    /// </summary>
    /// <param name="slot"></param>
    /// <returns></returns>
    public PaperDollModelEntry GetOrCreatePaperDollModelEntryBySlotNumber(int slot)
    {
        PaperDollModelEntry ret;
        // On a cache miss the slot table is scanned for a matching SlotNumber; if none matches,
        // null is returned and nothing is cached.
        if(!slotLookup.TryGetValue(slot, out ret))
        {
            var staticdata = StaticDataProvider.Get<EquipmentSlotTable>();
            var equipmentSlotDID = staticdata.GetIDs();
            foreach (DataID did in equipmentSlotDID)
            {
                var equipmentSlotData = staticdata.Get(did.ID);
                if(slot == equipmentSlotData.SlotNumber)
                {
                    ret = GetOrCreatePaperDollModelEntryBySlotDID(did);
                    break;
                }
            }
        }
        return ret;
    }

    /// <summary>
    /// Find the doll model by equipment slot data id. If it does not exist, creates the doll model for that slot.
    /// </summary>
    /// <param name="equipmentSlotDID"></param>
    /// <returns></returns>
    public PaperDollModelEntry GetOrCreatePaperDollModelEntryBySlotDID(DataID equipmentSlotDID)
    {
        PaperDollModelEntry ret;
        if(!PaperDoll.TryGetValue(equipmentSlotDID, out ret))
        {
            ret = new PaperDollModelEntry(equipmentSlotDID);
            // Each new entry goes into both maps; Dictionary.Add throws if two slot IDs in the
            // table share one SlotNumber.
            slotLookup.Add(ret.EquipmentSlotData.SlotNumber, ret);
            PaperDoll.Add(equipmentSlotDID, ret);
        }

        return ret;
    }

    /// <summary>
    /// Initializes the Paper doll with an entry for every equipment slot.
    /// </summary>
    private void InitializeDictionary()
    {
        var staticdata = StaticDataProvider.Get<EquipmentSlotTable>();
        var equipmentSlotDID = staticdata.GetIDs();
        foreach(DataID did in equipmentSlotDID)
        {
            GetOrCreatePaperDollModelEntryBySlotDID(did);
        }
    }

    private void UpdatePaperDoll()
    {
        if (this.EquippedItems == null) return;
        // All flags are cleared first so that only the slots receiving an item below end up
        // marked.
        foreach (var slot in slotLookup.Values)
        {
            slot.SlotIsEquipped = false;
        }

        for (int i = 0; i < this.EquippedItems.Count; i++)
        {
            // Index i maps to slot number i + 1, matching how PlayerInfo places items at slot
            // minus one: index 0 updates slot 1.
            var slot = GetOrCreatePaperDollModelEntryBySlotNumber(i + 1);
            slot.UpdateWithItem(EquippedItems[(i)]);

        }
        foreach(var slot in slotLookup.Values)
        {
            // Clearing InvItem does not clear EquipModel, so emptied slots drop their equipment
            // model here.
            if (!slot.SlotIsEquipped)
            {
                slot.EquipModel = null;
            }
        }
    }
}

/// <summary>
/// One paper-doll slot: its static slot data, the item in it, that item's static data and equipment
/// model, and whether it is filled.
/// </summary>
public class PaperDollModelEntry : NotificationObject
{
    private DataID slotDID;
    private EquipmentSlot equipmentSlotData;
    public bool showNotification = false;
    private InventoryItem invItem;
    private GameClient.EquipmentModelEntry equipModel;

    private bool slotIsEquipped;
    private Item itemStaticData;

    

    public PaperDollModelEntry(DataID equipmentSlotDID)
    {
        SlotDID = equipmentSlotDID;
        showNotification = false;
    }

    public DataID SlotDID
    {
        get { return slotDID; }
        set
        {
            SetProperty(ref this.slotDID, value, "SlotDID");
            var staticData = StaticDataProvider.Get<EquipmentSlotTable>();
            // Setting the slot ID also loads that slot's static data from the equipment slot
            // table.
            EquipmentSlotData = staticData.Get(SlotDID.ID);
        }
    }

    public EquipmentSlot EquipmentSlotData { get { return equipmentSlotData; } set { SetProperty(ref this.equipmentSlotData, value, "EquipmentSlotData"); } }


    public InventoryItem InvItem
    {
        get { return invItem; }
        set 
        {
            SetProperty(ref this.invItem, value, "InvItem");
            // A null item only marks the slot unequipped; ItemStaticData and EquipModel keep their
            // earlier values.
            SlotIsEquipped = InvItem != null;
            if (InvItem != null)
            {
                var itemStaticData = StaticDataProvider.Get<ItemTable>();
                ItemStaticData = itemStaticData.Get(DataIDService.Current.GetDataIDByID(InvItem.item_def));
                EquipModel = ServiceProvider.Current.GetRequiredService<GameClient.EquipmentModel>().GetOrCreateEquipmentEntry(InvItem, true);
            }
                
        }

    }

    public GameClient.EquipmentModelEntry EquipModel
    {
        get
        {
            return this.equipModel;
        }
        set
        {
            // A notification comparing the old and new model is queued only when showNotification
            // was set, the selected player is the local one, and the model actually changes; the
            // flag is then reset, so it covers a single assignment.
            if(showNotification && GameClient.PlayerModel.Current.SelectedPlayerIsMe && this.equipModel != value)
            {
                GameClient.PanelViewService.Current.NotificationQueue.EnqueueNotificationModel(new EquipmentNotificationModel(this.equipModel, value), 0f);
            }
            showNotification = false;
            SetProperty(ref this.equipModel, value, "EquipModel");
        }
    }

    public bool SlotIsEquipped { get { return slotIsEquipped; } set { SetProperty(ref slotIsEquipped, value, "SlotIsEquipped"); } }

    public Item ItemStaticData { get { return itemStaticData; } set { SetProperty(ref this.itemStaticData, value, "ItemStaticData"); } }

    public void UpdateWithItem(InventoryItem item)
    {
        // Deleted items are treated as absent, so the slot is emptied.
        if (item == null || item.is_deleted)
        {
            InvItem = null;
            return;
        }
        InvItem = item;
    }
}
