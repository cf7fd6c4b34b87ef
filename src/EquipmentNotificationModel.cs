using GameClient;

/// <summary>
/// Notice that the player's equipment in a slot changed: what was put on (or taken off).
/// </summary>
public class EquipmentNotificationModel : GameClient.NotificationModel
{
    public EquipmentNotificationModel(EquipmentModelEntry previous, EquipmentModelEntry current)
    {
        LocalizationService local = LocalizationService.Current;
        if (current != null)
        {
            TitleText = local.Get("EQUIPMENT_EQUIPPED");
            DescText = current.LocalizedName;
        }
        else
        {
            TitleText = local.Get("EQUIPMENT_UNEQUIPPED");
            DescText = previous != null ? previous.LocalizedName : string.Empty;
        }
    }
}
