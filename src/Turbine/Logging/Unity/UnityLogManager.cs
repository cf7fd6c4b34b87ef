/*
 * Holds one on/off flag per log level and hands out UnityLogger objects bound to itself. The
 * loggers read these flags on every Log call, so changing a flag later affects loggers that were
 * already handed out.
 */
namespace Turbine.Logging.Unity
{
	public class UnityLogManager : ILogManager
	{
		public bool IsDebugEnabled { get; set; }

		public bool IsInformationEnabled { get; set; }

		public bool IsTraceEnabled { get; set; }

		public bool IsWarningEnabled { get; set; }

		public bool IsErrorEnabled { get; set; }

		public bool IsFatalEnabled { get; set; }

		public bool IsExceptionEnabled { get; set; }

		/// <summary>
		/// Every level starts enabled except Trace.
		/// </summary>
		public UnityLogManager()
		{
			this.IsDebugEnabled = true;
			this.IsInformationEnabled = true;
			this.IsTraceEnabled = false;
			this.IsWarningEnabled = true;
			this.IsErrorEnabled = true;
			this.IsFatalEnabled = true;
			this.IsExceptionEnabled = true;
		}

		public ILogger GetLogger(string name)
		{
			// Each call creates a new logger; none are cached.
			return new UnityLogger(this, name);
		}
	}
}
