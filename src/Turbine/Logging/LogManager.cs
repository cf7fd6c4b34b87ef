using System;
using System.Collections.Generic;

namespace Turbine.Logging
{
	/// <summary>
	/// The process-wide log manager. <see cref="Current"/> starts as the null log manager, so
	/// loggers taken before logging is set up drop their messages instead of failing.
	/// </summary>
	public static class LogManager
	{
		private static ILogManager current = LogManager<NullLogger>.Instance;

		/// <summary>
		/// Setting null restores the null log manager.
		/// </summary>
		public static ILogManager Current
		{
			get { return current; }
			set { current = value ?? LogManager<NullLogger>.Instance; }
		}

		public static ILogger GetLogger(string name)
		{
			return Current.GetLogger(name);
		}

		public static ILogger GetLogger(Type type)
		{
			return Current.GetLogger(type);
		}

		public static ILogger GetLogger<T>()
		{
			return Current.GetLogger<T>();
		}
	}

	/// <summary>
	/// A log manager handing out one logger of type <typeparamref name="TLogger"/> per name.
	/// </summary>
	public class LogManager<TLogger> : ILogManager
		where TLogger : ILogger, new()
	{
		public static readonly LogManager<TLogger> Instance = new LogManager<TLogger>();

		private readonly Dictionary<string, TLogger> loggers = new Dictionary<string, TLogger>();

		public ILogger GetLogger(string name)
		{
			name = name ?? string.Empty;

			lock (loggers)
			{
				TLogger logger;
				if (!loggers.TryGetValue(name, out logger))
				{
					logger = new TLogger();
					var patternLogger = logger as CustomLoggerWithPattern;
					if (patternLogger != null)
					{
						patternLogger.Name = name;
					}

					loggers.Add(name, logger);
				}

				return logger;
			}
		}
	}
}
