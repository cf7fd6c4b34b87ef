using System.Collections.Generic;

namespace GameClient
{
	/// <summary>
	/// An analytics plugin that can also deliver notifications to the player.
	/// </summary>
	public interface IAnalyticsNotificationSource
	{
		bool IsNotificationEnabled { get; }

		IList<AnalyticsNotification> GetNotifications();
	}
}
