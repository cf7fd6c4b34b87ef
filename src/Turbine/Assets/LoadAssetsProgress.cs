/*
 * Counts assets loaded against a fixed total given at construction, raising property-change
 * notifications as loaders report progress. The count grows only through AddAssetLoaded or
 * AddAssetsLoaded, and ReadOnlyView hands observers a wrapper that forwards reads and events.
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
	/// A class that can be used to track progress for a make asset resident operation.
	/// </summary>
	public class LoadAssetsProgress : NotificationObject, ILoadAssetsProgress
	{
		private int assetsLoaded;

		/// <summary>
		/// Zero-total instance that reports completed and 100% from the start.
		/// </summary>
		public static ILoadAssetsProgress Complete = new LoadAssetsProgress(0);

		private ReadOnlyLoadAssetsProgress readOnlyView;
		public ReadOnlyLoadAssetsProgress ReadOnlyView 
		{
			get
			{
				return readOnlyView ?? (readOnlyView = new ReadOnlyLoadAssetsProgress(this));
			}
		}

		public LoadAssetsProgress(int totalAssetsToLoad)
		{
			// Negative totals are rejected; zero is allowed and means the operation is already
			// complete.
			Guard.Argument.IsTrue(totalAssetsToLoad >= 0, "totalAssetsToLoad", "Totals assets to load must be 0 or greater.");

			this.TotalAssetsToLoad = totalAssetsToLoad;
		}

		public void AddAssetLoaded()
		{
			this.AddAssetsLoaded(1);
		}

		public void AddAssetsLoaded(int count)
		{
			if (count == 0)
			{
				return;
			}

			// Atomic add so that loaders reporting from several threads do not overwrite each
			// other's counts.
			Interlocked.Add(ref assetsLoaded, count);

			this.RaisePropertyChanged(
				"AssetsLoaded",
				"AssetsLoadedPercentage",
				"IsCompleted");
		}

		public override string ToString()
		{
			return String.Format("{0} of {1} asset{2} loaded", 
				this.AssetsLoaded,
				this.TotalAssetsToLoad,
				StringUtils.Pluralize(this.TotalAssetsToLoad));
		}

		/// <summary>
		/// Virtual so subclasses can redefine completion; here it is true only when the count
		/// equals the total exactly.
		/// </summary>
		public virtual bool IsCompleted
		{
			get { return this.AssetsLoaded == this.TotalAssetsToLoad; }
		}

		public int AssetsLoaded
		{
			get { return assetsLoaded; }
		}

		public float AssetsLoadedPercentage
		{
			get
			{
				// A zero total returns 1 instead of dividing by zero; otherwise, for example, 2 of
				// 5 loaded gives 0.4.
				if (TotalAssetsToLoad == 0)
				{
					return 1.0f;
				}

				return (float)this.AssetsLoaded / (float)this.TotalAssetsToLoad;
			}
		}

		public int TotalAssetsToLoad { get; private set; }
	}
}
