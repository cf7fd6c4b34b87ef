/*
 * Tracks how many asset bundles of a residency operation have finished loading, alongside the
 * resource and byte counts kept by MakeResourcesResidentProgress. Loaders advance the counter
 * through AddLoadedAssetBundle or AddLoadedAssetBundles, which raise change notifications, and
 * observers either read the properties or subscribe through ReadOnlyView.
 */
using System;

using Turbine;
using Turbine.ComponentModel;
using Turbine.Resources;
using System.Threading;
using Turbine.Threading.Deferrable;

namespace Turbine.Assets
{
	/// <summary>
	/// A class that can be used to track progress for a make asset bundle resident operation.
	/// </summary>
	public class LoadAssetBundlesProgress : MakeResourcesResidentProgress, ILoadAssetBundlesProgress
	{
		private int assetBundlesLoaded;

		/// <summary>
		/// Shared instance with zero totals, so IsCompleted is true at once (0 == 0) and
		/// AssetBundlesLoadedPercentage returns 1.
		/// </summary>
		public static ILoadAssetBundlesProgress Complete = new LoadAssetBundlesProgress(0, 0, 0);

		private ReadOnlyLoadAssetBundlesProgress readOnlyView;
		/// <summary>
		/// Built on first access and reused afterwards, so every caller gets the same forwarding
		/// wrapper.
		/// </summary>
		public ReadOnlyLoadAssetBundlesProgress ReadOnlyView 
		{
			get
			{
				return readOnlyView ?? (readOnlyView = new ReadOnlyLoadAssetBundlesProgress(this));
			}
		}

		public LoadAssetBundlesProgress(int totalResourcesToMakeResident, long totalBytesToMakeResident, int totalResourcesWithUnknownSizesToMakeResident = 0)
			: base(totalResourcesToMakeResident, totalBytesToMakeResident, totalResourcesWithUnknownSizesToMakeResident) { }
	
		public void AddLoadedAssetBundle()
		{
			this.AddLoadedAssetBundles(1);
		}
		
		public void AddLoadedAssetBundles(int count)
		{
			// A zero count returns before notifying, so listeners never get an event for an
			// unchanged value.
			if (count == 0)
			{
				return;
			}

			// Interlocked.Add keeps increments from concurrent loaders from being lost.
			Interlocked.Add(ref assetBundlesLoaded, count);

			this.RaisePropertyChanged(
				"AssetBundlesLoaded",
				"AssetBundlesLoadedPercentage",
				"IsCompleted");
		}

		public override string ToString()
		{
			return String.Format("{0} of {1} asset bundle{2} loaded, {3}", 
				this.AssetBundlesLoaded, 
				this.TotalAssetBundlesToLoad, 
				StringUtils.Pluralize(this.TotalAssetBundlesToLoad),
				base.ToString());
		}



		public int AssetBundlesLoaded
		{
			get { return assetBundlesLoaded; }
		}

		public float AssetBundlesLoadedPercentage
		{
			get
			{
				// With no bundles to load, the operation counts as fully done instead of dividing
				// by zero.
				if (this.TotalAssetBundlesToLoad == 0)
				{
					return 1.0f;
				}

				// For example, 3 of 4 bundles loaded gives 0.75.
				return (float)this.AssetBundlesLoaded / (float)this.TotalAssetBundlesToLoad;
			}
		}

		public int TotalAssetBundlesToLoad
		{
			get { return this.TotalResourcesToMakeResident; }
		}

		/// <summary>
		/// Completion is decided only by the bundle count reaching the total passed to the
		/// constructor, not by the byte counts of the base class.
		/// </summary>
		public override bool IsCompleted
		{
			get { return this.AssetBundlesLoaded == this.TotalAssetBundlesToLoad; }
		}
	}
}
