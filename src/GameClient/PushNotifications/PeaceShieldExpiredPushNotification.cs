/*
 * Local notification warning that the player's peace shield is expiring. The creating constructor
 * requires an active peace shield boost and throws otherwise. It then builds localized text from
 * keys derived from PeaceShieldLocMessageKey. UpdateNativeNotification looks up the shield again
 * and sets the alert date to its end time.
 */
using System;
using GameClient.PushNotifications.Native;

namespace GameClient.PushNotifications
{
internal class PeaceShieldExpiredPushNotification : GamePushNotification
{
    private BoostModelEntry shield;
    private const string PeaceShieldLocMessageKey = "PEACE_SHIELD_EXPIRE";
    /// <summary>
    /// Set from the boost lookup in both the creating constructor and UpdateNativeNotification.
    /// </summary>
    private bool PeaceShieldActive;

    /// <summary>
    /// The restoring constructor does not run UpdateNativeNotification, so shield stays unset until
    /// an update runs.
    /// </summary>
    public PeaceShieldExpiredPushNotification(INativePushNotification notification) : base(notification)
    {
    }

    public PeaceShieldExpiredPushNotification()
    {
        // The out argument writes the found boost straight into the shield field.
        PeaceShieldActive = BoostModel.Current.TryGetItemOfType(GameShared.ReservedDataID.BoostPeaceShield, out this.shield);
        if (!PeaceShieldActive)
        {
            throw new InvalidOperationException("Attempting to create Peace Shield notification when user has no shield.");
        }

        AbstractPushNotificationFactory factory = NotificationService.Current.NotificationFactory;
        nativeNotification = factory.GenerateNative(GenerateArgsFromPeaceShield(shield));
        UpdateNativeNotification();
    }

    private LocalPushNotificationArgs GenerateArgsFromPeaceShield(BoostModelEntry shieldBoost)
    {
        // The key format expands to NOTIFICATION_PEACE_SHIELD_EXPIRE_ACTION and
        // NOTIFICATION_PEACE_SHIELD_EXPIRE_BODY; the shieldBoost parameter is not read.
        return new LocalPushNotificationArgs()
        {
            fireDate = DateTime.Now,
            alertAction = LocalizationService.Current.Get(String.Format("NOTIFICATION_{0}_ACTION", PeaceShieldLocMessageKey)),
            alertBody = LocalizationService.Current.Get(String.Format("NOTIFICATION_{0}_BODY", PeaceShieldLocMessageKey)),
            iconBadgeNumber = 1,
            hasAction = true,
            soundName = "default"
        };
    }

    public override void UpdateNativeNotification()
    {
        base.UpdateNativeNotification();
        INativeLocalPushNotification localNotification = (INativeLocalPushNotification)nativeNotification;

        // The shield is re-queried on every update, so an update after it ends throws instead of
        // keeping the old date.
        PeaceShieldActive = BoostModel.Current.TryGetItemOfType(GameShared.ReservedDataID.BoostPeaceShield, out this.shield);
        if (!PeaceShieldActive)
        {
            throw new NullReferenceException("Attempting to update Peace Shield notification but there is none active");
        }
        // No ID is written to user info; the alert time comes entirely from the current boost
        // model.
        localNotification.AlertDate = shield.EndTime.ToLocalTime();
    }
}
}
