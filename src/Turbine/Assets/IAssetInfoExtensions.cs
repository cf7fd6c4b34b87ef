using System;
using System.Collections.Generic;
using System.Linq;

using Turbine;
using Turbine.Resources;

namespace Turbine.Assets
{
	/// <summary>
	/// Extensions for looking up an asset's bundle through the resource database.
	/// </summary>
	public static class IAssetInfoExtensions
	{
		/// <summary>
		/// Returns the asset bundle dependencies associated with the <paramref name="assetInfoMetadata"/>.
		/// </summary>
		/// <param name="assetInfoMetadata">The asset info metadata.</param>
        /// <param name="resourceDatabase">The resource database.</param>
        /// <returns>The asset bundle resource ids that the associated with the <paramref name="assetInfoMetadata"/>; otherwise, empty an empty enumerable.</returns>
        /// <exception cref="Guard.ArgumentNullException">Occurs when <paramref name="assetInfoMetadata"/> is null.</exception>
        public static IEnumerable<ResourceId> GetAssetBundleDependencies(this IAssetInfoMetadata assetInfoMetadata, IResourceDatabase resourceDatabase)
		{
			Guard.Argument.IsNotNull(assetInfoMetadata, "assetInfoMetadata");

            // resourceDatabase is not guarded, so passing null throws a NullReferenceException
            // here.
            var assetBundleDatabaseEntry = resourceDatabase.GetEntry<AssetBundleResourceDatabaseEntry>(assetInfoMetadata.AssetBundleId);
            // An unknown bundle id gives a null entry. Null-conditional access keeps that from
            // throwing.
            var assetBundleDependencies = assetBundleDatabaseEntry?.Dependencies;

            // Callers always get a sequence, never null, even when the bundle or its dependency
            // list is missing.
            return assetBundleDependencies ?? Enumerable.Empty<ResourceId>();
		}
    }
}
