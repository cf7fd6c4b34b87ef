using System;
using Turbine.Resources;

namespace Turbine.Assets.Diagnostics
{
	/// <summary>
	/// Defines the properties that the a(n) <see cref="IAssetLoadInfo"/> object exposes.
	/// </summary>
	public interface IAssetLoadInfo
	{
		#region Properties

		/// <summary>
		/// Gets the metadata for the asset load information.
		/// </summary>
		IAssetInfoMetadata Metadata { get; }

		/// <summary>
		/// Gets the number of times that this asset has been requested to load.
		/// </summary>
		int LoadRequestCount { get; }

		/// <summary>
		/// Gets the timestamp with a resolution of one tick (one 100-nanosecond interval) storing the time of the most
		/// recent load request or <c>null</c> if this asset has not been requested to load yet.
		/// </summary>
		DateTime? LastLoadRequestTime { get; }

		/// <summary>
		/// Gets the number of times that this asset has actually been loaded.
		/// </summary>
		int LoadCount { get; }

		/// <summary>
		/// Gets the timestamp with a resolution of one tick (one 100-nanosecond interval) storing the time of the most
		/// recent asset load or <c>null</c> if this asset has not been loaded yet.
		/// </summary>
		DateTime? LastLoadTime { get; }

		#endregion
	}
}
