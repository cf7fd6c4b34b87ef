/*
 * Base class for remote notification coordinators: Initialize calls the subclass's Register, and
 * subclasses set Token and may react when a token is received.
 */
using System.Collections.Generic;
using GameClient.PushNotifications.Native;

namespace GameClient.PushNotifications
{
	public abstract class AbstractRemotePushNotificationCoordinator : IInitializeService
	{
		public string Token { get; protected set; }

		public void Initialize()
		{
			Register();
		}

		protected abstract void Register();

		protected abstract IList<GamePushNotification> GetNotifications();

        protected virtual void OnTokenRecieved(string hexToken) { }
	}
}
