/*
 * Analytics target that writes each event's name and string form to a named logger at Info level,
 * and logs an error instead for a null event.
 */
using Turbine;
using Turbine.Logging;
namespace GameClient
{
	public class LoggerAnalyticsEventTarget : IAnalyticsEventTarget
	{
		public LoggerAnalyticsEventTarget(LoggerAnalyticsEventTargetOptions options, ILogManager logManager = null)
		{
			// Null options fall back to the shared Default instance, whose LoggerName is null
			// because nothing sets it.
			Options = options ?? LoggerAnalyticsEventTargetOptions.Default;
			Logger = logManager.EnsureInstance().GetLogger(Options.LoggerName);
		}
		public LoggerAnalyticsEventTargetOptions Options
		{
			get;
			private set;
		}
		private ILogger Logger
		{
			get;
			set;
		}
		public void SendEvent(IAnalyticEvent @event)
		{
			if (@event == null)
			{
				Logger.Error("Analytic Event fired but it's null!");
				return;
			}
			Logger.Info("Analytic Event {0} {1}", new object[]
			{
				@event.EventName,
				@event.ToString()
			});
		}
	}
	public class LoggerAnalyticsEventTargetOptions
	{
		public static readonly LoggerAnalyticsEventTargetOptions Default = new LoggerAnalyticsEventTargetOptions();
		public string LoggerName
		{
			get;
			set;
		}
	}
}
