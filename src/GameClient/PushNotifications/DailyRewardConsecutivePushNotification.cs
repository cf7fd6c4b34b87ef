/*
 * Local notification for the next daily reward: the creating constructor fires it at the given
 * time with a localized title and body, and it stores no IDs in user info, so restoring it needs
 * no extra data.
 */
using System;
using GameClient.PushNotifications.Native;

namespace GameClient.PushNotifications
{
    public class DailyRewardConsecutivePushNotification : GamePushNotification
    {
        private const string NOTIFICATION_DAILY_REWARD_TITLE = "NOTIFICATION_DAILY_REWARD_TITLE";
        private const string NOTIFICATION_DAILY_REWARD_BODY = "NOTIFICATION_DAILY_REWARD_BODY";

		public DailyRewardConsecutivePushNotification(INativePushNotification notification) : base (notification)
		{
			UpdateNativeNotification();
		}

		public DailyRewardConsecutivePushNotification(DateTime timeToNextReward)
		{
			AbstractPushNotificationFactory factory = NotificationService.Current.NotificationFactory;
			// Unlike the building notifications, fireDate is the caller's time rather than now,
			// and the badge number is -1 instead of 1.
			nativeNotification = factory.GenerateNative(new LocalPushNotificationArgs()
			                                            {
				fireDate = timeToNextReward,
				alertAction = LocalizationService.Current.Get(NOTIFICATION_DAILY_REWARD_TITLE),
				alertBody = LocalizationService.Current.Get(NOTIFICATION_DAILY_REWARD_BODY),
				iconBadgeNumber = -1,
				hasAction = true,
				soundName = "default"
			});
			UpdateNativeNotification();
		}
    }
}
