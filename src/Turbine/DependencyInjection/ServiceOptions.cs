using System;

namespace Turbine.DependencyInjection
{
	/// <summary>
	/// Flags enum; None is zero so it is also the default.
	/// </summary>
	[Flags]
	public enum ServiceOptions
	{
		None = 0,
		AutoResolve = 1,
		/// <summary>
		/// The registration is added only when the collection has none for its type yet.
		/// </summary>
		OnlyIfNoService = 2
	}
}
