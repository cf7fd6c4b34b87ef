namespace Turbine.Logging
{
	public interface ILogger
	{
		/// <summary>
		/// Is the given level enabled for this logger?
		/// </summary>
		bool IsEnabled( LogLevel level );

		/// <summary>
		/// Log the message at the specified log level
		/// </summary>
		/// <param name="logEvent">Log event</param>
		void Log( LogEvent logEvent );

		/// <summary>
		/// Log the message at the specified log level
		/// </summary>
		void Log( LogLevel level, string message );

		/// <summary>
		/// Log the message at the specified log level
		/// </summary>
		void Log( LogLevel level, string format, params object[] arguments );

		/// <summary>
		/// Level check for Debug, so callers can skip building costly messages.
		/// </summary>
		bool IsDebugEnabled();

		/// <summary>
		/// Log the message at the Debug level.
		/// </summary>
		void Debug( string message );

		/// <summary>
		/// Log the message at the Debug level.
		/// </summary>
		void Debug( string format, params object[] arguments );

		bool IsInformationEnabled();

		/// <summary>
		/// Log the message at the Information level.
		/// </summary>
		void Info( string message );

		/// <summary>
		/// Log the message at the Information level.
		/// </summary>
		void Info( string format, params object[] arguments );

		bool IsTraceEnabled();

		/// <summary>
		/// Log the message at the Trace level.
		/// </summary>
		void Trace( string message );

		/// <summary>
		/// Log the message at the Trace level.
		/// </summary>
		void Trace( string format, params object[] arguments );

		bool IsWarningEnabled();

		/// <summary>
		/// Log the message at the Warning level.
		/// </summary>
		void Warn( string message );

		/// <summary>
		/// Log the message at the Warning level.
		/// </summary>
		void Warn( string format, params object[] arguments );

		bool IsErrorEnabled();

		/// <summary>
		/// Log the message at the Error level.
		/// </summary>
		void Error( string message );

		/// <summary>
		/// Log the message at the Error level.
		/// </summary>
		void Error( string format, params object[] arguments );

		bool IsFatalEnabled();

		/// <summary>
		/// Log the message at the Fatal level.
		/// </summary>
		void Fatal( string message );

		/// <summary>
		/// Log the message at the Fatal level.
		/// </summary>
		void Fatal( string format, params object[] arguments );
	}
}
