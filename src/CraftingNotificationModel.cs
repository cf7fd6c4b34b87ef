using GameClient;
using GameShared;

/// <summary>
/// Notice that the forge finished crafting an item.
/// </summary>
public class CraftingNotificationModel : GameClient.NotificationModel
{
    public CraftingNotificationModel(Item item)
    {
        LocalizationService local = LocalizationService.Current;
        TitleText = local.Get("CRAFTING_COMPLETED");
        DescText = local.Get(item.Name);
        SpriteName = item.Sprite;
    }
}
