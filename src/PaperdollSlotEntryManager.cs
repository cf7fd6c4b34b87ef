/*
 * Links one paperdoll slot in the UI to its PaperDollModel entry and, through
 * SelectEquipmentSlotCommand, opens the equipment-slot panel for that slot. Start resolves the
 * entry from the slot name set in the inspector, so ModelEntry is null until Start has run.
 */
using Turbine;
using Turbine.ComponentModel;
using Turbine.Unity;
using Turbine.Unity.Bindings;
using Turbine.Unity.Styling;
using UnityEngine;
using UnityEngine.UI;
using GameShared;
using GameClient;

public class PaperdollSlotEntryManager : NotificationMonoBehaviour
{
    [SerializeField]
    private string equipmentSlot;
    private PaperDollModelEntry modelEntry;
    private ICommand selectEquipmentSlotCommand;

    private void Start()
    {
        PaperDollModel paperDollModel = ServiceProvider.Current.GetRequiredService<PaperDollModel>();
        ModelEntry = paperDollModel.GetOrCreatePaperDollModelEntryBySlotDID(DataID.GetOrCreate(equipmentSlot));
    }

    public PaperDollModelEntry ModelEntry
    {
        get
        {
            return modelEntry;
        }
        set
        {
            this.SetProperty(ref modelEntry, value);
        }
    }

    public ICommand SelectEquipmentSlotCommand
    {
        get
        {
            // Built on first read and cached, so bindings always get the same command instance.
            return selectEquipmentSlotCommand ?? (selectEquipmentSlotCommand = new RelayCommand(arg =>
            {
                SelectEquipmentSlot();
            }));
        }
    }

    private void SelectEquipmentSlot()
    {
        PanelOptions options = new PanelOptions();
        options.panelType = PanelType.EquipmentSlot;
        // Each selection gets a fresh EquipmentForSlotManager, with the slot's entry passed
        // separately as the init argument.
        options.DataContext = new EquipmentForSlotManager();
        options.ModelInitArg = ModelEntry;
        PanelViewService panelViewService = ServiceProvider.Current.GetRequiredService<PanelViewService>();
        panelViewService.PanelViewStack.PushPanelDeferred(options);
    }
}
