using System;
using System.Text;

namespace Turbine.Logging
{
	/// <summary>
	/// A logger that renders each event through <see cref="Pattern"/> and hands the text to
	/// <see cref="Log(LogEvent, string)"/>. The pattern's placeholders are ${level}, ${logger},
	/// ${message}, ${exception}, ${date} and ${newline}; other text is copied as is.
	/// </summary>
	public abstract class CustomLoggerWithPattern : BaseLogger
	{
		public const string DefaultPattern = "${level} ${logger}: ${message}${exception}${newline}";

		public string Name { get; set; }

		public string Pattern { get; set; } = DefaultPattern;

		/// <summary>
		/// The lowest level that is logged; Off turns the logger off.
		/// </summary>
		public LogLevel MinimumLevel { get; set; } = LogLevel.Trace;

		protected override string LoggerName => Name;

		public override bool IsEnabled(LogLevel level)
		{
			return level != LogLevel.Off && MinimumLevel != LogLevel.Off && level >= MinimumLevel;
		}

		public override void Log(LogEvent logEvent)
		{
			if (logEvent == null || !IsEnabled(logEvent.Level))
			{
				return;
			}

			Log(logEvent, Render(logEvent));
		}

		protected abstract void Log(LogEvent logEvent, string renderedMessage);

		protected virtual string Render(LogEvent logEvent)
		{
			var builder = new StringBuilder(Pattern ?? string.Empty);
			builder.Replace("${level}", logEvent.Level.ToString());
			builder.Replace("${logger}", logEvent.LoggerName ?? string.Empty);
			builder.Replace("${date}", logEvent.TimeStamp.ToString("yyyy-MM-dd HH:mm:ss.fff"));
			builder.Replace("${exception}", logEvent.Exception != null ? Environment.NewLine + logEvent.Exception : string.Empty);
			builder.Replace("${newline}", Environment.NewLine);
			// The message goes in last, so placeholders inside the message text stay as written.
			builder.Replace("${message}", logEvent.Message ?? string.Empty);
			return builder.ToString();
		}
	}
}
