/*
 * Abstract base for loggers. A subclass supplies only IsEnabled and Log(LogEvent), and every
 * level-named helper such as Debug or Warn funnels into the two Log(level, ...) overloads. Those
 * check IsEnabled first, so a disabled level costs no formatting and no event. The format overload
 * formats with the invariant culture and attaches the first Exception found among the arguments to
 * the event.
 */
using System;
using System.Globalization;

namespace Turbine.Logging
{
	/// <summary>
	/// Implements every <see cref="ILogger"/> call on top of <see cref="IsEnabled"/> and
	/// <see cref="Log(LogEvent)"/>: a call at a disabled level is dropped before its message is formatted.
	/// </summary>
	public abstract class BaseLogger : ILogger
	{
		public abstract bool IsEnabled(LogLevel level);

		public abstract void Log(LogEvent logEvent);

		/// <summary>
		/// The name put on the events this logger creates.
		/// </summary>
		protected virtual string LoggerName => null;

		public virtual void Log(LogLevel level, string message)
		{
			if (IsEnabled(level))
			{
				Log(new LogEvent(level, LoggerName, message));
			}
		}

		public virtual void Log(LogLevel level, string format, params object[] arguments)
		{
			if (IsEnabled(level))
			{
				Log(new LogEvent(level, LoggerName, FormatMessage(format, arguments), FindException(arguments)));
			}
		}

		private static string FormatMessage(string format, object[] arguments)
		{
			// With no arguments the format string is returned as is, so a message that contains
			// braces but has no arguments is not passed to string.Format.
			if (format == null || arguments == null || arguments.Length == 0)
			{
				return format;
			}

			return string.Format(CultureInfo.InvariantCulture, format, arguments);
		}

		private static Exception FindException(object[] arguments)
		{
			if (arguments == null)
			{
				return null;
			}

			// Only the first exception is taken. For arguments ("x", ioError, otherError) the
			// event carries ioError, while all three are still passed to the format.
			foreach (var argument in arguments)
			{
				if (argument is Exception exception)
				{
					return exception;
				}
			}

			return null;
		}

		/// <summary>
		/// Each helper below maps a level name to a fixed LogLevel; Info and Warn map to
		/// Information and Warning.
		/// </summary>
		public bool IsDebugEnabled() { return IsEnabled(LogLevel.Debug); }

		public void Debug(string message) { Log(LogLevel.Debug, message); }

		public void Debug(string format, params object[] arguments) { Log(LogLevel.Debug, format, arguments); }

		public bool IsInformationEnabled() { return IsEnabled(LogLevel.Information); }

		public void Info(string message) { Log(LogLevel.Information, message); }

		public void Info(string format, params object[] arguments) { Log(LogLevel.Information, format, arguments); }

		public bool IsTraceEnabled() { return IsEnabled(LogLevel.Trace); }

		public void Trace(string message) { Log(LogLevel.Trace, message); }

		public void Trace(string format, params object[] arguments) { Log(LogLevel.Trace, format, arguments); }

		public bool IsWarningEnabled() { return IsEnabled(LogLevel.Warning); }

		public void Warn(string message) { Log(LogLevel.Warning, message); }

		public void Warn(string format, params object[] arguments) { Log(LogLevel.Warning, format, arguments); }

		public bool IsErrorEnabled() { return IsEnabled(LogLevel.Error); }

		public void Error(string message) { Log(LogLevel.Error, message); }

		public void Error(string format, params object[] arguments) { Log(LogLevel.Error, format, arguments); }

		public bool IsFatalEnabled() { return IsEnabled(LogLevel.Fatal); }

		public void Fatal(string message) { Log(LogLevel.Fatal, message); }

		public void Fatal(string format, params object[] arguments) { Log(LogLevel.Fatal, format, arguments); }
	}
}
