using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using UnityEngine;

using Turbine;
using Turbine.Resources;
using Turbine.Threading.Deferrable;

namespace Turbine.Assets
{
	/// <summary>
	/// Extension helpers over IAssetBundleManager. Every public entry point checks the manager for
	/// null first, and the overloads funnel into a few core members on the interface.
	/// </summary>
	public static class IAssetBundleManagerExtensions
	{
		/// <summary>
		/// Returns the resource IDs for all asset bundles described by the <paramref name="assetBundleManager"/>.
		/// </summary>
		/// <remarks>Requires that either a ResourceDatabase exists for the <paramref name="assetBundleManager"/>.</remarks>
		/// <param name="assetBundleManager">The asset bundle manager.</param>
		/// <returns></returns>
		public static IEnumerable<ResourceId> GetAssetBundleIds(this IAssetBundleManager assetBundleManager)
		{
			Guard.Argument.IsNotNull(assetBundleManager, "assetBundleManager");

			// The returned sequence is lazy, so the resource database is read when the caller
			// enumerates it, not when this method is called.
			return assetBundleManager.GetAssetBundles()
				.Select(ab => ab.ResourceId);
		}

		/// <summary>
		/// Returns the resource IDs for all asset bundles that belong to the specified <paramref name="group"/>.
		/// </summary>
		/// <remarks>Requires that either a ResourceDatabase exists for the <paramref name="assetBundleManager"/>.</remarks>
		/// <param name="assetBundleManager">The asset bundle manager.</param>
		/// <param name="group">The group.</param>
		/// <returns></returns>
		public static IEnumerable<ResourceId> GetAssetBundleIds(this IAssetBundleManager assetBundleManager, ResourceId group)
		{
			Guard.Argument.IsNotNull(assetBundleManager, "assetBundleManager");

			// This is lazy like the overload above. A group with no member bundles gives an empty
			// sequence, not an error.
			return assetBundleManager.GetAssetBundles(group)
				.Select(ab => ab.ResourceId);
		}

		/// <summary>
		/// Returns all asset bundle metadata available for the given <paramref name="assetBundleManager"/>.
		/// </summary>
		/// <remarks>Requires that either a ResourceDatabase exists for the <paramref name="assetBundleManager"/>.</remarks>
		/// <param name="assetBundleManager">The asset bundle manager.</param>
		/// <returns></returns>
		public static IEnumerable<IAssetBundleMetadata> GetAssetBundles(this IAssetBundleManager assetBundleManager)
		{
			Guard.Argument.IsNotNull(assetBundleManager, "assetBundleManager");

			// Only database entries of type AssetBundleResourceDatabaseEntry count as bundles. A
			// null ResourceDatabase throws here, not at the guard.
			return assetBundleManager.ResourceDatabase.GetEntries<AssetBundleResourceDatabaseEntry>()
				.Cast<IAssetBundleMetadata>();
		}

		/// <summary>
		/// Returns all asset bundle metadata that belong to the specified <paramref name="group"/>.
		/// </summary>
		/// <remarks>Requires that either a ResourceDatabase exists for the <paramref name="assetBundleManager"/>.</remarks>
		/// <param name="assetBundleManager">The asset bundle manager.</param>
		/// <param name="group">The group.</param>
		/// <returns></returns>
		public static IEnumerable<IAssetBundleMetadata> GetAssetBundles(this IAssetBundleManager assetBundleManager, ResourceId group)
		{
			Guard.Argument.IsNotNull(assetBundleManager, "assetBundleManager");

			// An entry whose Groups is null is treated as belonging to no group, so it is skipped
			// instead of throwing.
			return assetBundleManager.ResourceDatabase.GetEntries<AssetBundleResourceDatabaseEntry>()
				.Where(ab => ab.Groups?.Contains(group) ?? false)
				.Cast<IAssetBundleMetadata>();
		}


		/// <summary>
		/// Queries the <paramref name="assetBundleManager"/>'s <see cref="IResourceManager"/> for a specific asset bundle to see if it is currently resident and loaded into memory.
		/// </summary>
		/// <remarks>Although this method is available for Unity API compatability, its usage is discouraged.</remarks>
		/// <param name="assetBundleManager">The asset bundle manager.</param>
		/// <param name="assetBundleId">The asset bundle id.</param>
		/// <returns>
		///   <c>true</c> if the asset bundle is resident; otherwise, <c>false</c>.
		/// </returns>
		public static bool IsAssetBundleResident(this IAssetBundleManager assetBundleManager, ResourceId assetBundleId)
		{
			Guard.Argument.IsNotNull(assetBundleManager, "assetBundleManager");

			// Residency is answered by the resource manager, which is separate from
			// LoadedAssetBundles. A bundle can be resident without being loaded.
			return assetBundleManager.ResourceManager.IsResident(assetBundleId);
		}

		/// <summary>
		/// Queries the asset bundle manager for all asset bundles that are currently resident and loaded into memory.
		/// </summary>
		/// <remarks>Although this method is available for Unity API compatability, its usage is discouraged.</remarks>
		/// <param name="assetBundleManager">The asset bundle manager.</param>
		/// <returns>The ids of all asset bundles that are currently loaded</returns>
		public static IEnumerable<ResourceId> GetAssetBundlesResident(this IAssetBundleManager assetBundleManager)
		{
			Guard.Argument.IsNotNull(assetBundleManager, "assetBundleManager");

			// The list is built right away so the result is a snapshot of residency at call time.
			// A lazy query would give different answers each time it is enumerated.
			return assetBundleManager.GetAssetBundles()
				.Where(assetBundleEntry => assetBundleManager.ResourceManager.IsResident(assetBundleEntry.ResourceId))
				.Select(assetBundleEntry => assetBundleEntry.ResourceId)
				.ToList();
		}

		/// <summary>
		/// Queries the asset bundle manager for all asset bundles that are not currently resident in memory.
		/// </summary>
		/// <remarks>Although this method is available for Unity API compatability, its usage is discouraged.</remarks>
		/// <param name="assetBundleManager">The asset bundle manager.</param>
		/// <returns>The ids of all asset bundles that are not currently resident.</returns>
		public static IEnumerable<ResourceId> GetAssetBundlesNotResident(this IAssetBundleManager assetBundleManager)
		{
			Guard.Argument.IsNotNull(assetBundleManager, "assetBundleManager");

			// This is materialized for the same snapshot reason as GetAssetBundlesResident.
			// Together the two lists cover every known bundle exactly once.
			return assetBundleManager.GetAssetBundles()
				.Where(assetBundleEntry => !assetBundleManager.ResourceManager.IsResident(assetBundleEntry.ResourceId))
				.Select(assetBundleEntry => assetBundleEntry.ResourceId)
				.ToList();
		}

		/// <summary>
		/// Requests that an asset bundle containing the specified <paramref name="assetBundleId"/> become resident in memory.
		/// </summary>
		/// <remarks>Although this method is available for Unity API compatability, its usage is discouraged.</remarks>
		/// <param name="assetBundleManager">The asset bundle manager.</param>
		/// <param name="assetBundleId">The asset bundle id.</param>
		/// <param name="priority">The priority.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>An <see cref="IPromise"/> for the request.</returns>
		/// <exception cref="Guard.ArgumentNullException">Occurs when <paramref name="assetBundleManager"/> is null.</exception>
		/// <exception cref="ArgumentException">Occurs when there is no asset bundle identified by the <paramref name="assetBundleId"/>.</exception>
		public static IPromise MakeAssetBundleResident(this IAssetBundleManager assetBundleManager, ResourceId assetBundleId, int priority = 0, CancellationToken? cancellationToken = null)
		{
			// The single id is wrapped in a one-element sequence so that all validation and
			// request building happens in the plural overload.
			return assetBundleManager.MakeAssetBundlesResident(Enumerable.Repeat(assetBundleId, 1), priority, cancellationToken);
		}

		/// <summary>
		/// Requests that asset bundles identified by the specified <paramref name="assetBundleIds"/> become resident in memory.
		/// </summary>
		/// <remarks>Although this method is available for Unity API compatability, its usage is discouraged.</remarks>
		/// <param name="assetBundleManager">The asset bundle manager.</param>
		/// <param name="assetBundleIds">The asset bundle ids.</param>
		/// <param name="priority">The priority.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>An <see cref="IPromise"/> for the request.</returns>
		/// <exception cref="Guard.ArgumentNullException">Occurs when <paramref name="assetBundleManager"/> is null.</exception>
		/// <exception cref="ArgumentException">Occurs when one or more ids specified by <paramref name="assetBundleIds"/> are not identify an asset bundle.</exception>
		public static IPromise MakeAssetBundlesResident(this IAssetBundleManager assetBundleManager, IEnumerable<ResourceId> assetBundleIds, int priority = 0, CancellationToken? cancellationToken = null)
		{
			Guard.Argument.IsNotNull(assetBundleManager, "assetBundleManager");

			// Each id is looked up in the database and sent on as metadata. The lookup is lazy and
			// only runs when the metadata overload calls ToList, so a bad id fails there.
			return assetBundleManager.MakeAssetBundlesResident(assetBundleIds
				.Select(id => assetBundleManager.ResourceDatabase.GetEntry<AssetBundleResourceDatabaseEntry>(id))
				.Cast<IAssetBundleMetadata>(),
				priority,
				cancellationToken);
		}

		/// <summary>
		/// Requests that specified <paramref name="assetBundleMetadatas"/> become resident in memory.
		/// </summary>
		/// <remarks>Although this method is available for Unity API compatability, its usage is discouraged.</remarks>
		/// <param name="assetBundleManager">The asset bundle manager.</param>
		/// <param name="assetBundleMetadatas">The asset bundle metadatas.</param>
		/// <param name="priority">The priority.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>An <see cref="IPromise"/> for the request.</returns>
		/// <exception cref="Guard.ArgumentNullException">Occurs when <paramref name="assetBundleManager"/> or <paramref name="assetBundleMetadatas"/> is null.</exception>
		public static IPromise MakeAssetBundlesResident(this IAssetBundleManager assetBundleManager, IEnumerable<IAssetBundleMetadata> assetBundleMetadatas, int priority = 0, CancellationToken? cancellationToken = null)
		{
			Guard.Argument.IsNotNull(assetBundleManager, "assetBundleManager");
			// The residency manager is checked up front, so a missing one fails before any request
			// is built.
			Guard.Argument.IsNotNull(assetBundleManager.ResourceResidencyManager, "ResourceResidencyManager");
			Guard.Argument.IsNotNull(assetBundleMetadatas, "assetBundleMetadatas");

			// ToList fixes the metadata set when the request is made, so later changes to the
			// caller's sequence do not affect the deferred request.
			return assetBundleManager.ResourceResidencyManager.MakeResourcesResidentDeferred(new MakeResourcesResidentRequest()
			{
				ResourceMetadatas = assetBundleMetadatas.Cast<IResourceMetadata>().ToList(),
				Priority = priority,
				CancellationToken = cancellationToken
			});
		}

		/// <summary>
		/// Requests that all asset bundles included that belong to the specified <paramref name="group"/> become resident in memory.
		/// </summary>
		/// <remarks>Although this method is available for Unity API compatability, its usage is discouraged.</remarks>
		/// <remarks>Requires that either a <see cref="AssetBundleResourceDatabaseEntry"/> be supplied or the <paramref name="assetBundleManager"/> have a valid <see cref="IAssetBundleMetadataProvider"/>.</remarks>
		/// <param name="assetBundleManager">The asset bundle manager.</param>
		/// <param name="group">The group.</param>
		/// <param name="priority">The priority.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>An <see cref="IPromise"/> for the request.</returns>
		/// <exception cref="Guard.ArgumentNullException">Occurs when <paramref name="assetBundleManager"/> is null.</exception>
		/// <exception cref="InvalidOperationException">Occurs when <paramref name="assetBundleManager"/> fails to provide a valid <see cref="IAssetBundleMetadata"/> set to make residient. </exception>
		public static IPromise MakeAssetBundleGroupResident(this IAssetBundleManager assetBundleManager, ResourceId group, int priority = 0, CancellationToken? cancellationToken = null)
		{
			Guard.Argument.IsNotNull(assetBundleManager, "assetBundleManager");
			// This repeats the residency-manager guard so the failure comes before the group query
			// runs.
			Guard.Argument.IsNotNull(assetBundleManager.ResourceResidencyManager, "ResourceResidencyManager");

			// An empty group still produces a request, with an empty ResourceMetadatas list.
			return assetBundleManager.MakeAssetBundlesResident(
				assetBundleManager.GetAssetBundles(group).Cast<IAssetBundleMetadata>(), 
				priority, 
				cancellationToken);
		}

		/// <summary>
		/// Queries the asset bundle manager for a specific asset bundle to see if it is currently loaded.
		/// </summary>
		/// <remarks>Although this method is available for Unity API compatability, its usage is discouraged.</remarks>
		/// <param name="assetBundleManager">The asset bundle manager.</param>
		/// <param name="assetBundleId">The asset bundle id.</param>
		/// <returns>
		///   <c>true</c> if the asset bundle is loaded; otherwise, <c>false</c>.
		/// </returns>
		public static bool IsAssetBundleLoaded(this IAssetBundleManager assetBundleManager, ResourceId assetBundleId)
		{
			Guard.Argument.IsNotNull(assetBundleManager, "assetBundleManager");

			// This only checks LoadedAssetBundles, so a bundle that is resident or has a pending
			// load still reports false.
			return assetBundleManager.LoadedAssetBundles.ContainsKey(assetBundleId);
		}

		/// <summary>
		/// Loads the asset bundles identified by the specified <paramref name="requests"/>.
		/// </summary>
		/// <param name="assetBundleManager">The asset bundle manager.</param>
		/// <param name="requests">The requests.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>A promise for the request.</returns>
		/// <exception cref="Guard.ArgumentNullException">Occurs when <paramref name="assetBundleManager"/> is null.</exception>
		/// <exception cref="ArgumentException">Occurs when one or more ids specified by <paramref name="requests"/> does not identify an asset bundle.</exception>
		public static IPromise<IEnumerable<AssetBundle>> LoadAssetBundlesDeferred(this IAssetBundleManager assetBundleManager, IEnumerable<ResourceId> requests, CancellationToken? cancellationToken = null)
		{
			Guard.Argument.IsNotNull(assetBundleManager, "assetBundleManager");

			// This overload has no priority parameter and always requests priority 0.
			return assetBundleManager.LoadAssetBundlesDeferred(requests, 0, cancellationToken);
		}

		/// <summary>
		/// Loads the asset bundles included in the asset bundle group identified by <paramref name="group"/>.
		/// </summary>
		/// <remarks>Requires that either a ResourceDatabase exists for the <paramref name="assetBundleManager"/>.</remarks>
		/// <param name="assetBundleManager">The asset bundle manager.</param>
		/// <param name="group">The group.</param>
		/// <param name="priority">The priority.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>A promise for the request.</returns>
		/// <exception cref="Guard.ArgumentNullException">Occurs when <paramref name="assetBundleManager"/> is null.</exception>
		/// <exception cref="InvalidOperationException">Occurs when <paramref name="assetBundleManager"/> fails to provide a valid set 
		/// of <see cref="AssetBundleResourceDatabaseEntry"/>s.</exception>
		public static IPromise<IEnumerable<AssetBundle>> LoadAssetBundleGroupDeferred(this IAssetBundleManager assetBundleManager, ResourceId group, int priority = 0, CancellationToken? cancellationToken = null)
		{
			Guard.Argument.IsNotNull(assetBundleManager, "assetBundleManager");

			// Trace level controls whether the message is written, but the message is logged at
			// Info.
			if (assetBundleManager.Logger != null && assetBundleManager.Logger.IsTraceEnabled())
			{
				assetBundleManager.Logger.Info(String.Format("Loading asset bundle group: {0}",
					group.ToString()));
			}

			// The group is resolved into bundle ids through the resource database before loading.
			var assetBundleIds = assetBundleManager.GetAssetBundleIds(group);
			return assetBundleManager.LoadAssetBundlesDeferred(assetBundleIds, priority, cancellationToken);
		}

		/// <summary>
		/// Loads the asset bundle identified by <paramref name="assetBundleToLoad"/>.
		/// </summary>
		/// <param name="assetBundleManager">The asset bundle manager.</param>
		/// <param name="assetBundleToLoad">The requests.</param>
		/// <param name="priority">The priority.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>A promise for the request.</returns>
		/// <exception cref="Guard.ArgumentNullException">Occurs when <paramref name="assetBundleManager"/> is null.</exception>
		/// <exception cref="ArgumentException">Occurs when the <paramref name="assetBundleToLoad"/> does not identify an asset bundle.</exception>
		public static IPromise<AssetBundle> LoadAssetBundleDeferred(this IAssetBundleManager assetBundleManager, ResourceId assetBundleToLoad, int priority = 0, CancellationToken? cancellationToken = null)
		{
			Guard.Argument.IsNotNull(assetBundleManager, "assetBundleManager");

			// First() assumes the plural load returns one result per requested id. An empty result
			// would make the promise fail.
			return assetBundleManager.LoadAssetBundlesDeferred(new ResourceId[] { assetBundleToLoad }, priority, cancellationToken)
				.Then(assetBundles => assetBundles.First());
		}

		/// <summary>
		/// Loads the asset bundle identified by the string <paramref name="assetBundleToLoad"/>.
		/// </summary>
		/// <remarks>This override is provided for consistency with the Unity API.</remarks>
		/// <param name="assetBundleManager">The asset bundle manager.</param>
		/// <param name="assetBundleToLoad">The requests.</param>
		/// <param name="priority">The priority.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>A promise for the request.</returns>
		/// <exception cref="Guard.ArgumentNullException">Occurs when <paramref name="assetBundleManager"/> is null.</exception>
		/// <exception cref="ArgumentException">Occurs when the <paramref name="assetBundleToLoad"/> does not identify an asset bundle.</exception>
		public static IPromise<AssetBundle> LoadAssetBundleDeferred(this IAssetBundleManager assetBundleManager, string assetBundleToLoad, int priority = 0, CancellationToken? cancellationToken = null)
		{
			Guard.Argument.IsNotNull(assetBundleManager, "assetBundleManager");

			// Same as the ResourceId overload, after the name has been converted to an id.
			return assetBundleManager.LoadAssetBundlesDeferred(new string[] { assetBundleToLoad }, priority, cancellationToken)
				.Then(assetBundles => assetBundles.First());
		}

		/// <summary>
		/// Loads the asset bundles identified by the specified <paramref name="assetBundlesToLoad"/>.
		/// </summary>
		/// <param name="assetBundleManager">The asset bundle manager.</param>
		/// <param name="assetBundlesToLoad">The requests.</param>
		/// <param name="priority">The priority.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>A promise for the request.</returns>
		/// <exception cref="Guard.ArgumentNullException">Occurs when <paramref name="assetBundleManager"/> is null.</exception>
		/// <exception cref="ArgumentException">Occurs when one or more ids specified by <paramref name="assetBundlesToLoad"/> does not identify an asset bundle.</exception>
		public static IPromise<IEnumerable<AssetBundle>> LoadAssetBundlesDeferred(this IAssetBundleManager assetBundleManager, IEnumerable<string> assetBundlesToLoad, int priority = 0, CancellationToken? cancellationToken = null)
		{
			Guard.Argument.IsNotNull(assetBundleManager, "assetBundleManager");

			// String names are converted to ResourceIds before the core load is called.
			var requests = ResourceId.ToIds(assetBundlesToLoad);
			return assetBundleManager.LoadAssetBundlesDeferred(requests, priority, cancellationToken);
		}

		/// <summary>
		/// Queries the asset bundle manager for a specific asset bundle.
		/// </summary>
		/// <remarks>Although this method is available for Unity API compatability, its usage is discouraged.</remarks>
		/// <param name="assetBundleManager">The asset bundle manager.</param>
		/// <param name="assetBundleId">The asset bundle id.</param>
		/// <param name="assetBundle">The asset bundle.</param>
		/// <returns><c>true</c> if the asset bundle was retrieved; otherwise, <c>false</c>.</returns>
		/// <exception cref="Guard.ArgumentNullException">Occurs when <paramref name="assetBundleManager"/> is null.</exception>
		public static bool TryGetBundle(this IAssetBundleManager assetBundleManager, ResourceId assetBundleId, out AssetBundle assetBundle)
		{
			Guard.Argument.IsNotNull(assetBundleManager, "assetBundleManager");

			// Only bundles already in LoadedAssetBundles are returned. This never starts a load.
			return assetBundleManager.LoadedAssetBundles.TryGetValue(assetBundleId, out assetBundle);
		}

		/// <summary>
		/// Requests that an asset bundle identified by <paramref name="assetBundleId"/> be unloaded after all returned promises are completed.
		/// </summary>
		/// <param name="assetBundleManager">The asset bundle manager.</param>
		/// <param name="assetBundleId">The asset bundle id.</param>
		/// <param name="disposeAll">If set to <c>true</c>, all object instances of the given asset bundle are also unloaded.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>An <see cref="IPromise"/> for the request.</returns>
		/// <exception cref="Guard.ArgumentNullException">Occurs when <paramref name="assetBundleManager"/> is null.</exception>
		/// <exception cref="ArgumentException">Occurs when <paramref name="assetBundleId"/> does not identify an asset bundle.</exception>
		public static IPromise UnloadAssetBundleDeferred(this IAssetBundleManager assetBundleManager, ResourceId assetBundleId, bool disposeAll = false, CancellationToken? cancellationToken = null)
		{
			Guard.Argument.IsNotNull(assetBundleManager, "assetBundleManager");

			// The single id is wrapped in a one-element sequence so the plural overload handles
			// the unload.
			var assetBundleIds = Enumerable.Repeat(assetBundleId, 1);

			return assetBundleManager.UnloadAssetBundlesDeferred (assetBundleIds, disposeAll, cancellationToken);
		}

		/// <summary>
		/// Requests that the asset bundles identified by <paramref name="assetBundleStringIds"/> be unloaded after all returned promises are completed.
		/// </summary>
		/// <param name="assetBundleManager">The asset bundle manager.</param>
		/// <param name="assetBundleStringIds">The asset bundle string ids.</param>
		/// <param name="disposeAll">If set to <c>true</c> all object instances of the given asset bundle are also unloaded.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>An <see cref="IPromise"/> for the request.</returns>
		/// <exception cref="Guard.ArgumentNullException">Occurs when <paramref name="assetBundleManager"/> or <paramref name="assetBundleStringIds"/> is null.</exception>
		/// <exception cref="ArgumentException">Occurs when one or more ids specified by <paramref name="assetBundleStringIds"/> do not identify an asset bundle.</exception>
		public static IPromise UnloadAssetBundlesDeferred(this IAssetBundleManager assetBundleManager, IEnumerable<string> assetBundleStringIds, bool disposeAll = false, CancellationToken? cancellationToken = null)
		{
			Guard.Argument.IsNotNull(assetBundleManager, "assetBundleManager");
			Guard.Argument.IsNotNull(assetBundleStringIds, "assetBundleStringIds");

			// String ids are converted to ResourceIds, then handed to the core unload.
			var assetBundleIds = ResourceId.ToIds(assetBundleStringIds);

			return assetBundleManager.UnloadAssetBundlesDeferred(assetBundleIds, disposeAll, cancellationToken);
		}

		/// <summary>
		/// Requests that all asset bundles currently loaded and resident be unloaded after all returned promises are completed.
		/// This includes asset bundles that have been load requested but haven't actually been loaded yet.
		/// </summary>
		/// <param name="assetBundleManager">The asset bundle manager.</param>
		/// <param name="disposeAll">If set to <c>true</c> all object instances of the given asset bundle are also unloaded.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>An <see cref="IPromise"/> for the request.</returns>
		/// <exception cref="Guard.ArgumentNullException">Occurs when <paramref name="assetBundleManager"/> is null.</exception>
		public static IPromise UnloadAllAssetBundles(this IAssetBundleManager assetBundleManager, bool disposeAll = false, CancellationToken? cancellationToken = null)
		{
			Guard.Argument.IsNotNull(assetBundleManager, "assetBundleManager");

			// The keys are copied into a list first. The unload may change LoadedAssetBundles, and
			// enumerating the live key collection while it changes would throw.
			return assetBundleManager.UnloadAssetBundlesDeferred(assetBundleManager.LoadedAssetBundles.Keys.ToList(), disposeAll, cancellationToken);
		}

		/// <summary>
		/// Loads the requested asset identified by <paramref name="assetId"/>.
		/// </summary>
		/// <param name="assetBundleManager">The asset bundle manager.</param>
		/// <param name="assetId">The asset id.</param>
		/// <param name="type">The type of asset being loaded.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>A promise for the request.</returns>
		/// <exception cref="Guard.ArgumentNullException">Occurs when <paramref name="assetBundleManager"/> is null.</exception>
		/// <exception cref="ArgumentException">Occurs when <paramref name="assetId"/> identifies an asset that does not exist.</exception>
		public static IPromise<UnityEngine.Object> LoadAssetDeferred(this IAssetBundleManager assetBundleManager, ResourceId assetId, Type type = null, CancellationToken? cancellationToken = null)
		{
			Guard.Argument.IsNotNull(assetBundleManager, "assetBundleManager");

			// A null type is replaced with UnityEngine.Object, which asks for the asset without
			// type filtering.
			var requests = Enumerable.Repeat(new AssetLoadRequest(assetId, type ?? typeof(UnityEngine.Object)), 1);

			// Only one request is sent, so the first result is the asset.
			return assetBundleManager.LoadAssetsDeferred(requests, cancellationToken)
				.Then(results => results.First());
		}

		/// <summary>
		/// Loads the requested asset identified by <paramref name="assetId"/> and casts it to type <typeparamref name="T"/>.
		/// </summary>
		/// <remarks>This override is provided for consistency with the Unity API.</remarks>
		/// <typeparam name="T">The type of asset being loaded</typeparam>
		/// <param name="assetBundleManager">The asset bundle manager.</param>
		/// <param name="assetId">The asset id.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>A promise for the request.</returns>
		/// <exception cref="Guard.ArgumentNullException">Occurs when <paramref name="assetBundleManager"/> is null.</exception>
		/// <exception cref="ArgumentException">Occurs when <paramref name="assetId"/> identifies an asset that does not exist.</exception>
		public static IPromise<T> LoadAssetDeferred<T>(this IAssetBundleManager assetBundleManager, ResourceId assetId, CancellationToken? cancellationToken = null) where T : UnityEngine.Object
		{
			Guard.Argument.IsNotNull(assetBundleManager, "assetBundleManager");

			var requests = Enumerable.Repeat(new AssetLoadRequest(assetId, typeof(T)), 1);

			// The cast throws if the loaded object is not a T, and the promise fails with that
			// error.
			return assetBundleManager.LoadAssetsDeferred(requests, cancellationToken)
				.Then(results => (T)results.First());
		}

		/// <summary>
		/// Loads the requested asset as an array of type <see cref="Byte"/>.
		/// </summary>
		/// <param name="assetBundleManager">The asset bundle manager.</param>
		/// <param name="assetId">The asset id.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>A promise for the request.</returns>
		/// <exception cref="Guard.ArgumentNullException">Occurs when <paramref name="assetBundleManager"/> is null.</exception>
		/// <exception cref="ArgumentException">Occurs when <paramref name="assetId"/> identifies an asset that does not exist.</exception>
		public static IPromise<byte[]> LoadAssetBytesDeferred(this IAssetBundleManager assetBundleManager, ResourceId assetId, CancellationToken? cancellationToken = null)
		{
			// The asset is loaded as a TextAsset and its raw bytes are returned, so the asset has
			// to be stored as a TextAsset.
			return assetBundleManager.LoadAssetDeferred<TextAsset>(assetId, cancellationToken)
				.Then(textAsset => textAsset.bytes);
		}

		/// <summary>
		/// Loads the requested assets identified by <paramref name="assetIds"/>.
		/// </summary>
		/// <param name="assetBundleManager">The asset bundle manager.</param>
		/// <param name="assetIds">The asset ids.</param>
		/// <param name="type">Type of the.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>A promise for the request.</returns>
		/// <exception cref="Guard.ArgumentNullException">Occurs when <paramref name="assetBundleManager"/> or <paramref name="assetIds"/> is null.</exception>
		/// <exception cref="ArgumentException">Occurs when one or more ids specified by <paramref name="assetIds"/> identify an asset that does not exist.</exception>
		public static IPromise<IEnumerable<UnityEngine.Object>> LoadAssetsDeferred(this IAssetBundleManager assetBundleManager, IEnumerable<string> assetIds, Type type, CancellationToken? cancellationToken = null)
		{
			Guard.Argument.IsNotNull(assetBundleManager, "assetBundleManager");
			Guard.Argument.IsNotNull(assetIds, "assetIds");

			// String ids are converted to ResourceIds, then handed to the ResourceId overload.
			var requests = ResourceId.ToIds(assetIds);
			return assetBundleManager.LoadAssetsDeferred(requests, type, cancellationToken);
		}

		/// <summary>
		/// Loads the requested assets identified by <paramref name="assetIds"/>.
		/// </summary>
		/// <param name="assetBundleManager">The asset bundle manager.</param>
		/// <param name="assetIds">The asset ids.</param>
		/// <param name="type">Type of the.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>A promise for the request.</returns>
		/// <exception cref="Guard.ArgumentNullException">Occurs when <paramref name="assetBundleManager"/> or <paramref name="assetIds"/> is null.</exception>
		/// <exception cref="ArgumentException">Occurs when one or more ids specified by <paramref name="assetIds"/> identify an asset that does not exist.</exception>
		public static IPromise<IEnumerable<UnityEngine.Object>> LoadAssetsDeferred(this IAssetBundleManager assetBundleManager, IEnumerable<ResourceId> assetIds, Type type, CancellationToken? cancellationToken = null)
		{
			Guard.Argument.IsNotNull(assetBundleManager, "assetBundleManager");
			Guard.Argument.IsNotNull(assetIds, "assetIds");

			// Every request uses the same type, which here is passed through as given, with no
			// default for null.
			var requests = assetIds.Select(ai => new AssetLoadRequest(ai, type));
			return assetBundleManager.LoadAssetsDeferred(requests, cancellationToken);
		}

		/// <summary>
		/// Loads the requested assets identified by <paramref name="assetIds"/>.
		/// </summary>
		/// <typeparam name="T">The type of asset being loaded.</typeparam>
		/// <param name="assetBundleManager">The asset bundle manager.</param>
		/// <param name="assetIds">The asset ids.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>A promise for the request.</returns>
		/// <exception cref="Guard.ArgumentNullException">Occurs when <paramref name="assetBundleManager"/> or <paramref name="assetIds"/> is null.</exception>
		/// <exception cref="ArgumentException">Occurs when one or more ids specified by <paramref name="assetIds"/> identify an asset that does not exist.</exception>
		public static IPromise<IEnumerable<T>> LoadAssetsDeferred<T>(this IAssetBundleManager assetBundleManager, IEnumerable<string> assetIds, CancellationToken? cancellationToken = null) where T : UnityEngine.Object
		{
			// Cast<T> is lazy, so a result of the wrong type throws when the sequence is
			// enumerated, not when the promise resolves.
			return assetBundleManager.LoadAssetsDeferred(assetIds, typeof(T), cancellationToken)
				.Then(e => e.Cast<T>());
		}

		/// <summary>
		/// Loads the requested assets identified by <paramref name="assetIds"/>.
		/// </summary>
		/// <typeparam name="T">The type of asset being loaded.</typeparam>
		/// <param name="assetBundleManager">The asset bundle manager.</param>
		/// <param name="assetIds">The asset ids.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>A promise for the request.</returns>
		/// <exception cref="Guard.ArgumentNullException">Occurs when <paramref name="assetBundleManager"/> or <paramref name="assetIds"/> is null.</exception>
		/// <exception cref="ArgumentException">Occurs when one or more ids specified by <paramref name="assetIds"/> identify an asset that does not exist.</exception>
		public static IPromise<IEnumerable<T>> LoadAssetsDeferred<T>(this IAssetBundleManager assetBundleManager, IEnumerable<ResourceId> assetIds, CancellationToken? cancellationToken = null) where T : UnityEngine.Object
		{
			// The result is lazily cast, as in the string overload.
			return assetBundleManager.LoadAssetsDeferred(assetIds, typeof(T), cancellationToken)
				.Then(e => e.Cast<T>());
		}
	}
}
