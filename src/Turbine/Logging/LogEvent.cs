using System;

namespace Turbine.Logging
{
	/// <summary>
	/// One message to log: its level, the rendered message text, the logger's name and an optional exception.
	/// </summary>
	public class LogEvent
	{
		public LogLevel Level { get; }

		public string LoggerName { get; }

		public string Message { get; }

		public Exception Exception { get; }

		public DateTime TimeStamp { get; }

		public LogEvent(LogLevel level, string loggerName, string message, Exception exception = null)
		{
			Level = level;
			LoggerName = loggerName;
			Message = message;
			Exception = exception;
			TimeStamp = DateTime.Now;
		}
	}
}
