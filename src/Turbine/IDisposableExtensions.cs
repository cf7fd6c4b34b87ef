using System;

namespace Turbine
{
	/// <summary>
	/// Disposal helpers for fields that may be empty.
	/// </summary>
	public static class IDisposableExtensions
	{
		/// <summary>
		/// Disposes the object, or does nothing when it is <c>null</c>.
		/// </summary>
		public static void SafeDispose(this IDisposable disposable)
		{
			disposable?.Dispose();
		}
	}
}
