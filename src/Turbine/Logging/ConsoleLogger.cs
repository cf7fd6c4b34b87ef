using System;

namespace Turbine.Logging
{
	/// <summary>
	/// Writes each rendered event to the console; Error and Fatal go to standard error.
	/// </summary>
	public class ConsoleLogger : CustomLoggerWithPattern
	{
		protected override void Log(LogEvent logEvent, string renderedMessage)
		{
			if (logEvent.Level >= LogLevel.Error)
			{
				Console.Error.Write(renderedMessage);
			}
			else
			{
				Console.Write(renderedMessage);
			}
		}
	}
}
