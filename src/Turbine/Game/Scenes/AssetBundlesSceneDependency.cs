using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Turbine.Assets;
using Turbine.Collections;
using Turbine.Resources;
using Turbine.Threading;
using Turbine.Threading.Deferrable;

namespace Turbine.Game.Scenes
{
   /// <summary>
   /// Represents a dependency to one or more asset bundles that will be loaded and unloaded with the scene.
   /// </summary>
   public class AssetBundlesSceneDependency : SceneDependency
   {
      /// <summary>
      /// Gets a list of <see cref="AssetBundleResourceDatabaseEntry"/>s for the asset bundles that should be loaded with the scene.
      /// </summary>
      public IList<AssetBundleResourceDatabaseEntry> AssetBundles { get; }

      /// <summary>
      /// Gets a list of <see cref="ResourceId"/>s for the asset bundle groups that should be loaded with the scene.
      /// </summary>
      public IList<ResourceId> AssetBundleGroups { get; }

      /// <summary>
      /// Both sequences are copied into read-only lists, so later changes to the caller's
      /// collections have no effect.
      /// </summary>
      public AssetBundlesSceneDependency(IEnumerable<AssetBundleResourceDatabaseEntry> assetBundles, IEnumerable<ResourceId> assetBundleGroups)
      {
         Guard.Argument.IsNotNull(assetBundles, nameof(assetBundles));
         Guard.Argument.IsFalse(assetBundles.Where(ab => ab == null).Any(), nameof(assetBundles), "Asset bundles cannot contain nulls.");

         Guard.Argument.IsNotNull(assetBundleGroups, nameof(assetBundleGroups));
         Guard.Argument.IsFalse(assetBundleGroups.Where(abg => abg == null).Any(), nameof(assetBundleGroups), "Asset bundle groups cannot contain nulls.");

         AssetBundles = (assetBundles != null) ? new ReadOnlyCollection<AssetBundleResourceDatabaseEntry>(assetBundles.ToList()) : ListUtils<AssetBundleResourceDatabaseEntry>.Empty;
         AssetBundleGroups = (assetBundleGroups != null) ? new ReadOnlyCollection<ResourceId>(assetBundleGroups.ToList()) : ListUtils<ResourceId>.Empty;
      }

      public AssetBundlesSceneDependency(AssetBundlesSceneDependencyOptions options)
      {
         Guard.Argument.IsNotNull(options, nameof(options));
         // The option lists are never null; they are created in the options constructor.
         Guard.Argument.IsFalse(options.AssetBundles.Where(ab => ab == null).Any(), nameof(options), "Asset bundles cannot contain nulls.");
         Guard.Argument.IsFalse(options.AssetBundleGroups.Where(abg => abg == null).Any(), nameof(options), "Asset bundle groups cannot contain nulls.");

         // Sealed options can no longer change, so their read-only views are used directly;
         // unsealed ones are copied to freeze their contents.
         if (options.IsSealed)
         {
            AssetBundles = options.AssetBundles;
            AssetBundleGroups = options.AssetBundleGroups;
         }
         else
         {
            AssetBundles = new ReadOnlyCollection<AssetBundleResourceDatabaseEntry>(options.AssetBundles.ToList());
            AssetBundleGroups = new ReadOnlyCollection<ResourceId>(options.AssetBundleGroups.ToList());
         }
      }

      /// <summary>
      /// Starts asynchronously loading the asset bundles and asset bundle groups.
      /// </summary>
      /// <returns>The <see cref="SceneDependencyLoader"/> that manages the async load operation.</returns>
      public override SceneDependencyLoader LoadAsync()
      {
         var assetBundleManager = ServiceProvider.Current.GetRequiredService<IAssetBundleManager>();
         var waiter = new CoroutineWaiter();

         // The deferred result is adapted into a coroutine, so scene loading can yield on it.
         assetBundleManager.LoadAssetBundlesDeferred(GetAssetBundles(assetBundleManager), cancellationToken: null)
            .Succeed((ab) => waiter.Complete())
            .Fail((exc) => waiter.Fail(exc));

         return new SceneDependencyLoader(waiter.Wait());
      }

      /// <summary>
      /// Starts asynchronously unloading the asset bundles and asset bundle groups.
      /// </summary>
      /// <returns>The <see cref="SceneDependencyLoader"/> that manages the async unload operation.</returns>
      public override SceneDependencyLoader UnloadAsync()
      {
         var assetBundleManager = ServiceProvider.Current.GetRequiredService<IAssetBundleManager>();
         var waiter = new CoroutineWaiter();

         // The false argument is passed unchanged to the manager on every unload.
         assetBundleManager.UnloadAssetBundlesDeferred(GetAssetBundles(assetBundleManager), false)
            .Succeed(() => waiter.Complete())
            .Fail((exc) => waiter.Fail(exc));

         return new SceneDependencyLoader(waiter.Wait());
      }

      /// <summary>
      /// Groups are expanded through the manager on every call, so group contents are read at load
      /// and unload time, not at construction.
      /// </summary>
      private IEnumerable<ResourceId> GetAssetBundles(IAssetBundleManager assetBundleManager)
      {
         // Group members come first, then individual bundles; an id in both places appears twice
         // in the sequence.
         return AssetBundleGroups
            .SelectMany((abg) => assetBundleManager.GetAssetBundleIds(abg))
            .Concat(AssetBundles.Select((ab) => ab.ResourceId));
      }
   }
}
