using GameClient;
using GameShared;

/// <summary>
/// Notice that the player used an item: which, and how many.
/// </summary>
public class ItemUsedNotificationModel : GameClient.NotificationModel
{
    public ItemUsedNotificationModel(Item item, long quantity)
    {
        LocalizationService local = LocalizationService.Current;
        TitleText = local.Get("ITEM_USED");
        DescText = string.Format("{0} {1}", quantity, local.Get(item.Name));
        SpriteName = item.Sprite;
    }
}
