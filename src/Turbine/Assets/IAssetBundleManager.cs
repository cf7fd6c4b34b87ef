using System;
using System.Collections.Generic;
using System.Threading;
using Turbine.Logging;
using Turbine.Resources;
using Turbine.Threading;
using Turbine.Threading.Deferrable;
using UnityEngine;
using ILogger = Turbine.Logging.ILogger;

namespace Turbine.Assets
{
	/// <summary>
	/// Defines the methods that the a(n) <see cref="IAssetBundleManager"/> object exposes.
	/// </summary>
	public interface IAssetBundleManager
	{
		#region Properties

		/// <summary>
		/// Gets the <see cref="ILogger"/> used by this instance of the <see cref="AssetBundleManager"/>.
		/// </summary>
		ILogger Logger { get; }

		/// <summary>
		/// Gets the read-only resource database containing all the resources the manager should be aware of.
		/// </summary>
		IResourceDatabase ResourceDatabase { get; }

		/// <summary>
		/// Gets the resource manager used to load the assets in the specified database.
		/// </summary>
		IResourceManager ResourceManager { get; }

		/// <summary>
		/// Gets the residency manager that makes sure the specified resources are currently loaded when requested.
		/// </summary>
		IResourceResidencyManager ResourceResidencyManager { get; }

		/// <summary>
		/// Gets a dictionary of all loaded asset bundles and their identifiers.
		/// </summary>
		IDictionary<ResourceId, AssetBundle> LoadedAssetBundles { get; }

		#endregion

		#region Events

		/// <summary>
		/// Raised after an asset bundle has been loaded. The arguments carry the loaded bundle and
		/// its details.
		/// </summary>
		event EventHandler<AssetBundleLoadedEventArgs> AssetBundleLoaded;

		/// <summary>
		/// Raised after an asset bundle has been unloaded. Handlers should not expect the bundle to
		/// still be present in LoadedAssetBundles.
		/// </summary>
		event EventHandler<AssetBundleEventArgs> AssetBundleUnloaded;

		#endregion

		#region Functions

		/// <summary>
		/// Starts loading the specified asset bundles on a background thread and automatically loads their dependencies.
		/// </summary>
		/// <param name="requests">A collection of resource identifiers describing the asset bundle resources that
		/// should be loaded.</param>
		/// <param name="priority">The priority of the load request.</param>
		/// <param name="cancellationToken">The cancellation token that can be used to cancel the load request.</param>
		/// <returns>A promise that is fulfilled when the asset bundles are loaded.</returns>
		/// <exception cref="ArgumentNullException"><c>requests</c> is <c>null</c>.</exception>
		/// <exception cref="ArgumentException">One of the resources requested is actually an asset and not an asset
		/// bundle.</exception>
		IPromise<IEnumerable<AssetBundle>> LoadAssetBundlesDeferred(
			IEnumerable<ResourceId> requests, int priority = 0,
			CancellationToken? cancellationToken = null);

		/// <summary>
		/// Starts loading the assets with the specified identifiers on a background thread.
		/// </summary>
		/// <param name="requests">A collection of requests for the assets to load.</param>
		/// <param name="cancellationToken">The cancellation token that can be used to cancel the load request.</param>
		/// <returns>A promise that is fulfilled when the assets have been loaded.</returns>
		/// <exception cref="ArgumentNullException"><c>requests</c> is <c>null</c>.</exception>
		IPromise<IEnumerable<UnityEngine.Object>> LoadAssetsDeferred(
			IEnumerable<AssetLoadRequest> requests, CancellationToken? cancellationToken = null);

		/// <summary>
		/// Starts unloading the specified asset bundles on a background thread and automatically unloads their now
		/// unloaded dependencies.
		/// </summary>
		/// <param name="requests">A collection of resource identifiers describing the asset bundle resources that
		/// should be unloaded.</param>
		/// <param name="disposeAll">if set to <c>true</c>, the assets in the bundle are destroyed as well.</param>
		/// <param name="cancellationToken">The cancellation token used to determine if the operation should be
		/// cancelled.</param>
		/// <returns>A promise that is fulfilled when the asset bundles are unloaded.</returns>
		/// <exception cref="ArgumentNullException"><c>requests</c> is <c>null</c>.</exception>
		/// <exception cref="ArgumentException">One of the resources requested is actually and asset and not an asset
		/// bundle.</exception>
		IPromise UnloadAssetBundlesDeferred(
			IEnumerable<ResourceId> requests, bool disposeAll = false, CancellationToken? cancellationToken = null);

		#endregion
	}
}
