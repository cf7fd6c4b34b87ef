/*
 * Base for analytics notifications that must name their non-null source, with title and message
 * set by subclasses.
 */
using static Turbine.Guard;
namespace GameClient
{
	public abstract class AnalyticsNotification
	{
		public IAnalyticsNotificationSource Source { get; private set; }

		public string Title { get; protected set; }

		public string Message { get; protected set; }

		public AnalyticsNotification(IAnalyticsNotificationSource source)
		{
			Argument.IsNotNull(source, "source");
			Source = source;
		}
	}
}
