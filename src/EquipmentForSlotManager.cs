/*
 * Builds the list of equipment one paper-doll slot can take, and offers commands to unequip the
 * slot's current item or to open the forge for that slot. Initialize refreshes the equipment model
 * and then sets ModelEntry, whose setter rebuilds the list. Each entry in the list calls
 * RefreshEquipmentList back after it equips. The list is ordered so that items needing the highest
 * castle level come first.
 */
using System.Linq;
using GameClient;
using Turbine;
using Turbine.Collections;
using Turbine.ComponentModel;
using Turbine.Threading.Deferrable;
using GameShared;

public class EquipmentForSlotManager : NotificationObject, IInitializable
{
    private PaperDollModelEntry modelEntry;

    public EquipmentForSlotManager()
    {
    }

    /// <summary>
    /// Cleared and refilled in place by RefreshEquipmentList, so the same instance stays bound
    /// unless replaced through the setter.
    /// </summary>
    private NotifyList<EquipmentForSlotEntry> equipmentList = new NotifyList<EquipmentForSlotEntry>();
    public NotifyList<EquipmentForSlotEntry> EquipmentList
    {
        get { return equipmentList; }
        set { SetProperty(ref equipmentList, value, "EquipmentList"); }
    }

    public PaperDollModelEntry ModelEntry
    {
        get { return modelEntry; }
        set
        {
            // Every assignment triggers a rebuild, and a null entry leaves the list empty.
            SetProperty(ref modelEntry, value, "ModelEntry");
            RefreshEquipmentList();
        }
    }

    private ICommand removeEquippedCommand;
    public ICommand RemoveEquippedCommand
    {
        get
        {
            if (null == removeEquippedCommand)
            {
                removeEquippedCommand = new RelayCommand((object arg) =>
                {
                    RemoveEquipped();
                });
            }
            return removeEquippedCommand;
        }
    }

    private void RemoveEquipped()
    {
        // The slot's equipped reference is cleared only after the deferred unequip succeeds, and
        // after the list has been rebuilt.
        ModelEntry.EquipModel.UnequipDeferred()
            .Then(() =>
            {
                RefreshEquipmentList();
                ModelEntry.EquipModel = null;
            });
    }

    public void RefreshEquipmentList()
    {
        // Cleared before the null check, so a missing ModelEntry yields an empty list rather than
        // stale rows.
        EquipmentList.Clear();

        if (null != ModelEntry)
        {
            var highestCaliberEquipment = ServiceProvider.Current.GetRequiredService<EquipmentModel>().GetEquipmentForSlot(ModelEntry.EquipmentSlotData.DID);
            // OrderBy is stable and Reverse turns the order descending. For example, castle levels
            // 3, 1, 5 become 5, 3, 1, and items with equal levels end up in the reverse of the
            // order the model returned them.
            highestCaliberEquipment = highestCaliberEquipment.OrderBy(o => o.EquipmentStaticData.RequiredCastleLevel).ToList();
            highestCaliberEquipment.Reverse();

            for (int i = 0; i < highestCaliberEquipment.Count; ++i)
            {
                EquipmentList.Add(new EquipmentForSlotEntry(highestCaliberEquipment[i], this));
            }
        }
    }

    public void Initialize(object arg, object panelType)
    {
        // Called before ModelEntry is assigned, because that assignment immediately reads the
        // model's equipment for the slot.
        ServiceProvider.Current.GetRequiredService<EquipmentModel>().RefreshEquipment();

        // The cast throws InvalidCastException for any argument that is not a PaperDollModelEntry.
        // A null argument gives an empty list.
        ModelEntry = (PaperDollModelEntry)arg;
    }

    private ICommand openForgeToSlotCommand;
    public ICommand OpenForgeToSlotCommand
    {
        get
        {
            if (null == openForgeToSlotCommand)
            {
                openForgeToSlotCommand = new RelayCommand((object arg) =>
                {
                    OpenForgeToSlot();
                });
            }
            return openForgeToSlotCommand;
        }
    }

    private void OpenForgeToSlot()
    {
        var buildingModel = ServiceProvider.Current.GetRequiredService<BuildingModel>();
        var forgeModelEntry = buildingModel.GetHighestLevelModelEntryForBuildingDID(ReservedDataID.ForgeBuilding);

        // A level of zero or less means no forge is built, so the player is sent to the building
        // instead of the forge panel.
        if (0 >= forgeModelEntry.Level)
        {
            BuildingModel.Current.GoToBuilding(ReservedDataID.ForgeBuilding, true);
        }
        else
        {
            GameClient.PanelOptions panelOptions = new GameClient.PanelOptions();
            panelOptions.panelType = GameClient.PanelType.ForgePanel;
            // The forge panel receives this slot's data as its init argument, so it can open on
            // the matching slot.
            panelOptions.ModelInitArg = ModelEntry.EquipmentSlotData;

            ServiceProvider.Current.GetRequiredService<PanelViewService>().PanelViewStack.PushPanelDeferred(panelOptions);
        }
    }
}
