/// <summary>
/// Int-backed enum with two values, Foreground and Background.
/// </summary>
public enum UIUserNotificationActivationMode : int
{
    UIUserNotificationActivationModeForeground,
    UIUserNotificationActivationModeBackground
}
