/// <summary>
/// Builds a two-second power-change notification with a localized title, the power icon and an
/// empty description, storing the int amount in the long PowerChanged.
/// </summary>
public class PowerAdjustNotificationModel : GameClient.NotificationModel, IPowerNotificationModel
{
	private const string powerIcon = "icon_power.png";

	public PowerAdjustNotificationModel(int power)
    {
        this.PowerChanged = power;
        this.TitleText = GameClient.LocalizationService.Current.Get("POWER_ADJUSTED");
        this.SpriteName = PowerAdjustNotificationModel.powerIcon;
        this.DescText = string.Empty;
        this.Duration = 2f;
    }

    public long PowerChanged { get; set; }
}
