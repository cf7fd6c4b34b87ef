/// <summary>
/// Int-backed enum with two values, Default and Minimal.
/// </summary>
public enum UIUserNotificationActionContext : int
{
    UIUserNotificationActionContextDefault,
    UIUserNotificationActionContextMinimal
}
