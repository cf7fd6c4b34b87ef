/*
 * Implements Unity's ILogHandler with both methods empty, so anything sent to it is dropped;
 * Instance is a single shared handler.
 */
using System;

using UnityEngine;

using Object = UnityEngine.Object;

namespace Turbine.Logging.Unity
{
	public class NullUnityLogger : ILogHandler
	{
		public static ILogHandler Instance = new NullUnityLogger();

		public void LogException(Exception exception, Object context)
		{ }

		public void LogFormat(LogType logType, Object context, string format, params object[] args)
		{ }
	}
}
