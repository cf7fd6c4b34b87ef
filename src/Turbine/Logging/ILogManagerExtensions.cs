using System;

namespace Turbine.Logging
{
	public static class ILogManagerExtensions
	{
		/// <summary>
		/// Returns the given manager, else <see cref="LogManager.Current"/>, which is never null.
		/// </summary>
		public static ILogManager EnsureInstance(this ILogManager logManager)
		{
			return logManager ?? LogManager.Current;
		}

		/// <summary>
		/// A logger named after the type's full name.
		/// </summary>
		public static ILogger GetLogger(this ILogManager logManager, Type type)
		{
			Guard.Argument.IsNotNull(logManager, nameof(logManager));
			Guard.Argument.IsNotNull(type, nameof(type));

			return logManager.GetLogger(type.FullName);
		}

		public static ILogger GetLogger<T>(this ILogManager logManager)
		{
			return logManager.GetLogger(typeof(T));
		}
	}
}
