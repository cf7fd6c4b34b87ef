using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Turbine.Assets;
using Turbine.ComponentModel;
using Turbine.Resources;

namespace Turbine.Game.Scenes
{
   using IResourceDatabaseExtensions = Turbine.Resources.IResourceDatabaseExtensions;

   /// <summary>
   /// Represents options used to configure creation of <see cref="AssetBundlesSceneDependency"/> instances.
   /// </summary>
   public class AssetBundlesSceneDependencyOptions : SealableObject
   {
      /// <summary>
      /// Each list is exposed only through a read-only wrapper, so additions must go through the
      /// Add methods, which check the sealed state.
      /// </summary>
      private List<AssetBundleResourceDatabaseEntry> assetBundles;
      private IList<AssetBundleResourceDatabaseEntry> readOnlyAssetBundles;
      private List<ResourceId> assetBundleGroups;
      private IList<ResourceId> readOnlyAssetBundleGroups;

      /// <summary>
      /// Gets a list of asset bundle ids to load.
      /// </summary>
      public IList<AssetBundleResourceDatabaseEntry> AssetBundles
      {
         get { return readOnlyAssetBundles; }
      }

      /// <summary>
      /// Gets a list of asset bundle group ids to load.
      /// </summary>
      public IList<ResourceId> AssetBundleGroups
      {
         get { return readOnlyAssetBundleGroups; }
      }

      /// <summary>
      /// Creates a new instance of the <see cref="AssetBundlesSceneDependencyOptions"/> class.
      /// </summary>
      public AssetBundlesSceneDependencyOptions()
      {
         assetBundles = new List<AssetBundleResourceDatabaseEntry>();
         readOnlyAssetBundles = new ReadOnlyCollection<AssetBundleResourceDatabaseEntry>(assetBundles);

         assetBundleGroups = new List<ResourceId>();
         readOnlyAssetBundleGroups = new ReadOnlyCollection<ResourceId>(assetBundleGroups);
      }

      /// <summary>
      /// Adds the given asset bundle string guid to the set of asset bundles to load.
      /// </summary>
      /// <param name="assetBundleId">The asset bundle id to add.</param>
      public void AddAssetBundle(string assetBundleId)
      {
         AddAssetBundle(ResourceId.Create(assetBundleId));
      }

      /// <summary>
      /// Adds the given asset bundle <see cref="ResourceId"/> to the set of asset bundles to load.
      /// </summary>
      /// <param name="assetBundleId">The asset bundle id to add.</param>
      public void AddAssetBundle(ResourceId assetBundleId)
      {
         // This uses GetEntry, whereas AddAssetBundles uses GetRequiredEntry; the two overloads
         // may act differently on an unknown id.
         var assetBundle = ServiceProvider.Current.GetService<IResourceDatabase>().GetEntry<AssetBundleResourceDatabaseEntry>(assetBundleId);
         AddAssetBundle(assetBundle);
      }

      /// <summary>
      /// Duplicates are ignored, so the list keeps the order of first insertion.
      /// </summary>
      public void AddAssetBundle(AssetBundleResourceDatabaseEntry assetBundle)
      {
         VerifyAccess();

         if (!assetBundles.Contains(assetBundle))
         {
            assetBundles.Add(assetBundle);
         }
      }

      /// <summary>
      /// Adds the given collection of asset bundle string ids to the set of asset bundles to load.
      /// </summary>
      /// <param name="assetBundleIds">The collection of asset bundle ids to add.</param>
      public void AddAssetBundles(IEnumerable<string> assetBundleIds)
      {
         var assetBundles = assetBundleIds
            .Select((assetBundleId) => ResourceId.Create(assetBundleId));

         AddAssetBundles(assetBundles);
      }

      /// <summary>
      /// The lookup is lazy, so entries are resolved only when the range overload enumerates them.
      /// </summary>
      public void AddAssetBundles(IEnumerable<ResourceId> assetBundleIds)
      {
         var resourceDatabase = ServiceProvider.Current.GetRequiredService<IResourceDatabase>();

         var assetBundles = assetBundleIds
            .Select((assetBundleId) => resourceDatabase.GetRequiredEntry<AssetBundleResourceDatabaseEntry>(assetBundleId));

         AddAssetBundles(assetBundles);
      }

      public void AddAssetBundles(IEnumerable<AssetBundleResourceDatabaseEntry> assetBundle)
      {
         VerifyAccess();

         // Except also drops duplicates within the input itself, so adding [a, a, b] adds a and b
         // once each.
         assetBundles.AddRange(assetBundle.Except(assetBundles));
      }

      /// <summary>
      /// Each bundle id is walked at most once per call, so bundles that depend on each other in a
      /// cycle are handled.
      /// </summary>
      public void AddAssetBundlesWithDependencies(IEnumerable<ResourceId> assetBundleIds)
      {
         AddAssetBundlesWithDependencies(assetBundleIds, new HashSet<ResourceId>());
      }

      private void AddAssetBundlesWithDependencies(IEnumerable<ResourceId> assetBundleIds, HashSet<ResourceId> visited)
      {
         if (assetBundleIds == null)
         {
            return;
         }

         var resourceDatabase = ServiceProvider.Current.GetService<IResourceDatabase>();
         foreach (var assetBundleId in assetBundleIds)
         {
            if (!visited.Add(assetBundleId))
            {
               continue;
            }

            var assetBundleEntry = resourceDatabase.GetEntry<AssetBundleResourceDatabaseEntry>(assetBundleId);

            // AddAssetBundle skips duplicates, and ids already visited are not walked again.
            AddAssetBundle(assetBundleEntry);

            AddAssetBundlesWithDependencies(assetBundleEntry.Dependencies, visited);
         }
      }

      /// <summary>
      /// Adds the given asset bundle guid string to the set of asset bundle groups to load.
      /// </summary>
      /// <param name="assetBundleGroupId">The asset bundle id to add.</param>
      public void AddAssetBundleGroup(string assetBundleGroupId)
      {
         AddAssetBundleGroup(ResourceId.Create(assetBundleGroupId));
      }

      /// <summary>
      /// Adds the given asset bundle <see cref="ResourceId"/> to the set of asset bundle groups to load.
      /// </summary>
      /// <param name="assetBundleGroupId">The asset bundle id to add.</param>
      public void AddAssetBundleGroup(ResourceId assetBundleGroupId)
      {
         VerifyAccess();

         if (!assetBundleGroups.Contains(assetBundleGroupId))
         {
            assetBundleGroups.Add(assetBundleGroupId);
         }
      }

      /// <summary>
      /// Adds the given collection of asset bundle string ids to the set of asset bundle groups to load.
      /// </summary>
      /// <param name="assetBundleIds">The collection of asset bundle ids to add.</param>
      public void AddAssetBundleGroups(IEnumerable<string> assetBundleIds)
      {
         var assetBundleGroups = assetBundleIds
            .Select((assetBundleId) => ResourceId.Create(assetBundleId));

         AddAssetBundleGroups(assetBundleGroups);
      }

      /// <summary>
      /// Adds the given collection of asset bundle <see cref="ResourceId"/>s to the set of asset bundle groups to load.
      /// </summary>
      /// <param name="assetBundleGroupIds">The collection of asset bundle ids to add.</param>
      public void AddAssetBundleGroups(IEnumerable<ResourceId> assetBundleGroupIds)
      {
         VerifyAccess();

         // Not re-checked for nulls here; the dependency constructor rejects null groups instead.
         assetBundleGroups.AddRange(assetBundleGroupIds.Except(assetBundleGroups));
      }
   }
}
