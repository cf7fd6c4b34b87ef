/// <summary>
/// Int-backed enum with two values, Default and TextInput.
/// </summary>
public enum UIUserNotificationActionBehavior : int
{
    UIUserNotificationActionBehaviorDefault,
    UIUserNotificationActionBehaviorTextInput
}
