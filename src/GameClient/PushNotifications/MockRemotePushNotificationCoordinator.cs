/*
 * Remote coordinator whose registration does nothing and whose GetNotifications returns null
 * instead of a list.
 */
using GameClient.PushNotifications;
using System.Collections.Generic;

namespace GameClient.PushNotifications
{
    public class MockRemotePushNotificationCoordinator : AbstractRemotePushNotificationCoordinator
    {
        public MockRemotePushNotificationCoordinator()
        {
        }

        protected override IList<GamePushNotification> GetNotifications()
        {
            return null;
        }

        protected override void Register()
        {

        }
    }
}
