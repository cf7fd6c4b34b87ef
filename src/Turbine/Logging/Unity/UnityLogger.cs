/*
 * Writes log events to the Unity console, filtering them by the flags of the UnityLogManager it
 * was given rather than through IsEnabled.
 */
using System;
using static Turbine.Guard;
namespace Turbine.Logging.Unity
{
	public class UnityLogger : BaseLogger
	{
		public string Name { get; }

		public ILogManager LogManager { get; }

		internal UnityLogManager UnityLogManager { get { return this.LogManager as UnityLogManager; } }

		public UnityLogger(ILogManager logManager, string name)
		{
			Argument.IsNotNull(logManager, "logManager");
			Argument.IsNotNull(name, "name");

			this.LogManager = logManager;

			Name = name;
		}

		/// <summary>
		/// Reports every level as enabled, so the level check happens in Log instead.
		/// </summary>
		public override bool IsEnabled(LogLevel level)
		{
			return true;
		}

		/// <summary>
		/// Error and Fatal go to LogError, Warning goes to LogWarning, and Debug, Information and
		/// Trace go to Log, each only when its flag is on. The exception is logged separately
		/// afterwards. An Error event with an exception and both flags on produces LogError
		/// followed by LogException. The same event with IsErrorEnabled off still logs the
		/// exception.
		/// </summary>
		public override void Log(LogEvent logEvent)
		{
			string message = logEvent.Message;
			
			if ((logEvent.Level == LogLevel.Error && this.UnityLogManager.IsErrorEnabled) || (logEvent.Level == LogLevel.Fatal && this.UnityLogManager.IsFatalEnabled))
			{
				UnityEngine.Debug.LogError(message);
			}
			else if (logEvent.Level == LogLevel.Warning && this.UnityLogManager.IsWarningEnabled)
			{
				UnityEngine.Debug.LogWarning(message);
			}
			else if ((logEvent.Level == LogLevel.Debug && this.UnityLogManager.IsDebugEnabled) || (logEvent.Level == LogLevel.Information && this.UnityLogManager.IsInformationEnabled) || (logEvent.Level == LogLevel.Trace && this.UnityLogManager.IsTraceEnabled))
			{
				UnityEngine.Debug.Log(message);
			}

			if (logEvent.Exception != null && this.UnityLogManager.IsExceptionEnabled)
			{
				UnityEngine.Debug.LogException(logEvent.Exception);
			}
		}
	}
}
