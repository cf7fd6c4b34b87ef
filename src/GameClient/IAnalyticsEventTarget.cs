namespace GameClient
{
	/// <summary>
	/// Something analytics events are sent to (the AnalyticsManager, the log, the analytics plugins).
	/// </summary>
	public interface IAnalyticsEventTarget
	{
		void SendEvent(IAnalyticEvent @event);
	}
}
