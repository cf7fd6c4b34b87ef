using System;
using System.Diagnostics;

namespace Turbine.Logging
{
	public static class ILoggerTimeExtensions
	{
		/// <summary>
		/// Times the code until the result is disposed, then logs the message at Debug level with
		/// the elapsed <see cref="TimeSpan"/> as argument {0} and the given arguments from {1} on.
		/// Nothing is timed when Debug is off.
		/// </summary>
		public static IDisposable DebugTime(this ILogger logger, string format, params object[] arguments)
		{
			if (logger == null || !logger.IsDebugEnabled())
			{
				return Disposable.Default;
			}

			return new TimedLog(logger, format, arguments ?? new object[0]);
		}

		private sealed class TimedLog : IDisposable
		{
			private readonly ILogger logger;
			private readonly string format;
			private readonly object[] arguments;
			private readonly Stopwatch stopwatch = Stopwatch.StartNew();
			private bool disposed;

			public TimedLog(ILogger logger, string format, object[] arguments)
			{
				this.logger = logger;
				this.format = format;
				this.arguments = arguments;
			}

			public void Dispose()
			{
				if (disposed)
				{
					return;
				}

				disposed = true;
				stopwatch.Stop();

				var allArguments = new object[arguments.Length + 1];
				allArguments[0] = stopwatch.Elapsed;
				Array.Copy(arguments, 0, allArguments, 1, arguments.Length);
				logger.Debug(format, allArguments);
			}
		}
	}
}
