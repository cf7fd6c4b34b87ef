namespace Turbine.Logging
{
	/// <summary>
	/// A logger with every level switched off; it drops everything.
	/// </summary>
	public class NullLogger : BaseLogger
	{
		public static readonly NullLogger Instance = new NullLogger();

		public override bool IsEnabled(LogLevel level)
		{
			return false;
		}

		public override void Log(LogEvent logEvent)
		{
		}
	}
}
