using System;

namespace Turbine.Client
{
	/// <summary>
	/// Defines a set of values that represent flags that define the behavior of the 
	/// <see cref="IBuildMapFactory"/> object.
	/// </summary>
	[Flags]
	public enum BuildMapVersionFlags
	{
		/// <summary>
		/// No flags.
		/// </summary>
		None = 0,

		/// <summary>
		/// The check for asset bundles that are out of date, using timestamps and CRCs, should be performed before
		/// any are loaded.
		/// </summary>
		OutOfDate = 1 << 0,

		/// <summary>
		/// The build map versions are overridden by the test build map versions when a DLC is installed.
		/// </summary>
		Override = 1 << 1
	}
}
