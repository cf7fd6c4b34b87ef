using System.Collections.Generic;

namespace Turbine.Assets.Diagnostics
{
	/// <summary>
	/// Defines the properties that the a(n) <see cref="IAssetLoadingTracker"/> object exposes.
	/// </summary>
	public interface IAssetLoadingTracker
	{
		#region Properties

		/// <summary>
		/// Gets or sets the name of the active asset bundle load group.
		/// </summary>
		/// <value>
		/// If this value is <c>null</c> or the same value as an existing group, the active load group is changed.
		/// </value>
		string ActiveGroupName { get; set; }

		/// <summary>
		/// Gets the names of the asset bundle load groups.
		/// </summary>
		IList<string> AssetBundleLoadGroupNames { get; }

		/// <summary>
		/// Gets the active asset bundle load group.
		/// </summary>
		IList<IAssetBundleLoadInfo> ActiveAssetBundleLoadGroup { get; }

		/// <summary>
		/// Gets the asset bundle load groups.
		/// </summary>
		IDictionary<string, IList<IAssetBundleLoadInfo>> AssetBundleLoadGroups { get; }

		#endregion

		#region Functions

		/// <summary>
		/// Gets an asset bundle load group with the specified name.
		/// </summary>
		/// <param name="name">The name of the group.</param>
		/// <returns>An asset bundle load group.</returns>
		IList<IAssetBundleLoadInfo> GetAssetBundleLoadingGroup(string name);

		/// <summary>
		/// Clears all asset bundle load groups.
		/// </summary>
		void Clear();

		#endregion
	}
}
