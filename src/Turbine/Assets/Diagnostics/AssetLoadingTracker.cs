/*
 * Records diagnostics for asset bundle and asset loading. Request events arrive as resource ids
 * and are resolved through the resource database, while loaded and unloaded events carry metadata
 * directly. Each bundle gets one record per load group, created the first time it appears in
 * whichever group is active at that moment, and each asset record sits under its bundle's record.
 * All state is guarded by one lock, and changing the active group sends later events to new
 * records while leaving earlier ones untouched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Turbine.Resources;

namespace Turbine.Assets.Diagnostics
{
	/// <summary>
	/// Counts asset bundle and asset load and unload requests and completions, per named load group.
	/// Requests name resources by id; their metadata is looked up in the resource database.
	/// </summary>
	public class AssetLoadingTracker : IAssetLoadingTracker, IAssetLoadingTrackerInternal
	{
		public const string DefaultGroupName = "Default";

		/// <summary>
		/// Counters for a single asset; the record is added to its bundle record's LoadedAssets as
		/// soon as the asset is requested, before any load completes.
		/// </summary>
		private class AssetLoadInfo : IAssetLoadInfo
		{
			public AssetLoadInfo(IAssetInfoMetadata metadata)
			{
				Metadata = metadata;
			}

			public IAssetInfoMetadata Metadata { get; }
			public int LoadRequestCount { get; set; }
			public DateTime? LastLoadRequestTime { get; set; }
			public int LoadCount { get; set; }
			public DateTime? LastLoadTime { get; set; }
		}

		private class AssetBundleLoadInfo : IAssetBundleLoadInfo
		{
			public AssetBundleLoadInfo(IAssetBundleMetadata metadata)
			{
				Metadata = metadata;
			}

			public IAssetBundleMetadata Metadata { get; }
			public int LoadRequestCount { get; set; }
			public DateTime? LastLoadRequestTime { get; set; }
			public int LoadCount { get; set; }
			public DateTime? LastLoadTime { get; set; }
			public int UnloadRequestCount { get; set; }
			public DateTime? LastUnloadRequestTime { get; set; }
			public int UnloadCount { get; set; }
			public DateTime? LastUnloadTime { get; set; }
			public IList<IAssetLoadInfo> LoadedAssets { get; } = new List<IAssetLoadInfo>();
			public IAssetLoadInfo MostRecentlyRequestedAsset { get; set; }
			public IAssetLoadInfo MostRecentlyLoadedAsset { get; set; }
		}

		private readonly object syncRoot = new object();
		/// <summary>
		/// Maps each group name to its bundle records; the default group is present after
		/// construction and after Clear.
		/// </summary>
		private readonly Dictionary<string, IList<IAssetBundleLoadInfo>> groups = new Dictionary<string, IList<IAssetBundleLoadInfo>>();
		private string activeGroupName = DefaultGroupName;

		public AssetLoadingTracker(IResourceDatabase resourceDatabase)
		{
			Guard.Argument.IsNotNull(resourceDatabase, nameof(resourceDatabase));
			ResourceDatabase = resourceDatabase;
			groups.Add(DefaultGroupName, new List<IAssetBundleLoadInfo>());
		}

		protected IResourceDatabase ResourceDatabase { get; }

		/// <summary>
		/// Setting a name makes that group active, creating it when it does not exist yet; null selects the
		/// default group.
		/// </summary>
		public string ActiveGroupName
		{
			get { lock (syncRoot) return activeGroupName; }
			set
			{
				lock (syncRoot)
				{
					// Null falls back to the default group. The group is created here so that its
					// name is listed at once, before any event reaches it.
					activeGroupName = value ?? DefaultGroupName;
					GetOrCreateGroup(activeGroupName);
				}
			}
		}

		public IList<string> AssetBundleLoadGroupNames
		{
			get { lock (syncRoot) return groups.Keys.ToList(); }
		}

		public IList<IAssetBundleLoadInfo> ActiveAssetBundleLoadGroup
		{
			// Returns the live list rather than a copy, so later events show up in it.
			get { lock (syncRoot) return GetOrCreateGroup(activeGroupName); }
		}

		public IDictionary<string, IList<IAssetBundleLoadInfo>> AssetBundleLoadGroups
		{
			// The dictionary is copied, but the lists inside it are the live group lists.
			get { lock (syncRoot) return new Dictionary<string, IList<IAssetBundleLoadInfo>>(groups); }
		}

		public IList<IAssetBundleLoadInfo> GetAssetBundleLoadingGroup(string name)
		{
			lock (syncRoot)
			{
				IList<IAssetBundleLoadInfo> group;
				// Unlike the ActiveGroupName setter, this lookup never creates a group; an unknown
				// name yields null.
				return groups.TryGetValue(name ?? DefaultGroupName, out group) ? group : null;
			}
		}

		public void Clear()
		{
			lock (syncRoot)
			{
				// Removes every record and resets the active group, so later events count from
				// zero in a new default group.
				groups.Clear();
				groups.Add(DefaultGroupName, new List<IAssetBundleLoadInfo>());
				activeGroupName = DefaultGroupName;
			}
		}

		public virtual void RaiseAssetBundleLoadsRequested(IEnumerable<ResourceId> requests)
		{
			Guard.Argument.IsNotNull(requests, nameof(requests));
			// A single timestamp, taken before the lock, is shared by every request in the batch.
			var now = DateTime.Now;

			lock (syncRoot)
			{
				// Ids with no bundle entry in the resource database are skipped; a known bundle
				// seen for the first time gets a new record in the active group before it is
				// counted.
				foreach (var info in requests.Select(FindAssetBundleInfo).Where(i => i != null))
				{
					info.LoadRequestCount++;
					info.LastLoadRequestTime = now;
				}
			}
		}

		public virtual void RaiseAssetBundleLoaded(IAssetBundleMetadata assetBundleMetadata)
		{
			Guard.Argument.IsNotNull(assetBundleMetadata, nameof(assetBundleMetadata));

			lock (syncRoot)
			{
				var info = GetOrCreateAssetBundleInfo(assetBundleMetadata);
				info.LoadCount++;
				info.LastLoadTime = DateTime.Now;
			}
		}

		public virtual void RaiseAssetBundleUnloadsRequested(IEnumerable<ResourceId> requests)
		{
			Guard.Argument.IsNotNull(requests, nameof(requests));
			var now = DateTime.Now;

			lock (syncRoot)
			{
				foreach (var info in requests.Select(FindAssetBundleInfo).Where(i => i != null))
				{
					info.UnloadRequestCount++;
					info.LastUnloadRequestTime = now;
				}
			}
		}

		public virtual void RaiseAssetBundleUnloaded(IAssetBundleMetadata assetBundleMetadata)
		{
			Guard.Argument.IsNotNull(assetBundleMetadata, nameof(assetBundleMetadata));

			lock (syncRoot)
			{
				var info = GetOrCreateAssetBundleInfo(assetBundleMetadata);
				info.UnloadCount++;
				info.LastUnloadTime = DateTime.Now;
			}
		}

		public virtual void RaiseAssetLoadsRequested(IEnumerable<AssetLoadRequest> requests)
		{
			Guard.Argument.IsNotNull(requests, nameof(requests));
			var now = DateTime.Now;

			lock (syncRoot)
			{
				foreach (var request in requests)
				{
					// The request is counted only if both the asset's entry and its bundle's entry
					// are found in the resource database.
					var assetMetadata = ResourceDatabase.GetEntry<AssetInfoResourceDatabaseEntry>(request.ResourceId);
					var info = assetMetadata != null ? GetOrCreateAssetInfo(assetMetadata) : null;
					if (info == null)
					{
						continue;
					}

					info.Item2.LoadRequestCount++;
					info.Item2.LastLoadRequestTime = now;
					// Item1 is the bundle record and Item2 is the asset record.
					info.Item1.MostRecentlyRequestedAsset = info.Item2;
				}
			}
		}

		public virtual void RaiseAssetLoaded(IAssetInfoMetadata assetMetadata)
		{
			Guard.Argument.IsNotNull(assetMetadata, nameof(assetMetadata));

			lock (syncRoot)
			{
				var info = GetOrCreateAssetInfo(assetMetadata);
				// Null when the asset's bundle id has no entry in the resource database.
				if (info == null)
				{
					return;
				}

				info.Item2.LoadCount++;
				info.Item2.LastLoadTime = DateTime.Now;
				info.Item1.MostRecentlyLoadedAsset = info.Item2;
			}
		}

		/// <summary>
		/// Every caller shown holds syncRoot; this method takes no lock of its own.
		/// </summary>
		private IList<IAssetBundleLoadInfo> GetOrCreateGroup(string name)
		{
			IList<IAssetBundleLoadInfo> group;
			if (!groups.TryGetValue(name, out group))
			{
				group = new List<IAssetBundleLoadInfo>();
				groups.Add(name, group);
			}
			return group;
		}

		private AssetBundleLoadInfo FindAssetBundleInfo(ResourceId assetBundleId)
		{
			var metadata = ResourceDatabase.GetEntry<AssetBundleResourceDatabaseEntry>(assetBundleId);
			return metadata != null ? GetOrCreateAssetBundleInfo(metadata) : null;
		}

		private AssetBundleLoadInfo GetOrCreateAssetBundleInfo(IAssetBundleMetadata metadata)
		{
			var group = GetOrCreateGroup(activeGroupName);
			// This is a linear search by resource id, so separate metadata objects that share an
			// id update the same record.
			var info = group.OfType<AssetBundleLoadInfo>().FirstOrDefault(i => Equals(i.Metadata.ResourceId, metadata.ResourceId));
			if (info == null)
			{
				info = new AssetBundleLoadInfo(metadata);
				group.Add(info);
			}
			return info;
		}

		private Tuple<AssetBundleLoadInfo, AssetLoadInfo> GetOrCreateAssetInfo(IAssetInfoMetadata assetMetadata)
		{
			var bundleInfo = FindAssetBundleInfo(assetMetadata.AssetBundleId);
			if (bundleInfo == null)
			{
				return null;
			}

			// Assets are matched by resource id within the bundle record's list, giving one asset
			// record per bundle record.
			var info = bundleInfo.LoadedAssets.OfType<AssetLoadInfo>().FirstOrDefault(i => Equals(i.Metadata.ResourceId, assetMetadata.ResourceId));
			if (info == null)
			{
				info = new AssetLoadInfo(assetMetadata);
				bundleInfo.LoadedAssets.Add(info);
			}
			return Tuple.Create(bundleInfo, info);
		}
	}
}
