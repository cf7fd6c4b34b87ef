/*
 * Wraps one piece of equipment offered for a paper-doll slot and gives it a command that equips
 * it. The command first compares the item's required level with the player's displayed level. If
 * the level is too low, it shows a failure notice, unless the notification queue is already
 * running. Otherwise it starts the deferred equip and asks the owning manager to rebuild its list
 * once the equip finishes.
 */
using Turbine;
using Turbine.ComponentModel;
using Turbine.Threading.Deferrable;

public class EquipmentForSlotEntry : NotificationObject
{
    /// <summary>
    /// Owning manager, whose list is rebuilt after each successful equip from this entry.
    /// </summary>
    private EquipmentForSlotManager eManager;

    public EquipmentForSlotEntry(GameClient.EquipmentModelEntry eqp, EquipmentForSlotManager manager)
    {
        Equipment = eqp;
        eManager = manager;
    }

    private GameClient.EquipmentModelEntry equipment;
    public GameClient.EquipmentModelEntry Equipment
    {
        get { return equipment; }
        set { SetProperty(ref equipment, value, "Equipment"); }
    }

    private ICommand equipCommand;
    public ICommand EquipCommand
    {
        get
        {
            // Created on first read and reused afterwards, so bindings always get the same command
            // instance.
            if (null == equipCommand)
            {
                equipCommand = new RelayCommand((object arg) =>
                {
                    Equip();
                });
            }
            return equipCommand;
        }
    }

    private void Equip()
    {
        // The null check guards a requirement that may be absent. With a requirement of 12 and a
        // displayed level of 10, the equip is refused here.
        if (null != Equipment.EquipmentStaticData.RequiredLordLevel
            && Equipment.EquipmentStaticData.RequiredLordLevel > ServiceProvider.Current.GetRequiredService<ExperienceModel>().DisplayXP.Level)
        {
            // While the notification queue is running, a refused equip is dropped silently instead
            // of adding another notice.
            if (GameClient.PanelViewService.Current.NotificationQueue.IsQueueRunning)
            {
                return;
            }
            else
            {
                GameClient.DialogUtils.CreateCookie(GameClient.LocalizationService.Current.Get("EQUIPMENT_EQUIP_FAIL", true), GameClient.LocalizationService.Current.Get("EQUIPMENT_EQUIP_FAIL_REASON", true), GameClient.DialogUtils.CookieType.MED);
                return;
            }
        }
        Equipment.EquipDeferred()
            .Then(() =>
            {
                // The rebuild waits for the equip to complete, so the list shows the new equipped
                // state.
                eManager.RefreshEquipmentList();
            });

    }
}
