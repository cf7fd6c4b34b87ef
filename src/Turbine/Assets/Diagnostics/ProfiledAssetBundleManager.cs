/*
 * Wraps another IAssetBundleManager, passing each property and event straight through. Around the
 * three deferred operations it logs the elapsed time, resident and virtual process memory before
 * and after, the deltas, and the sorted resource ids. The snapshot is taken when the call starts
 * and the line is logged once the returned promise settles, whether it succeeds or fails. Timings
 * therefore cover the whole deferred operation, and memory deltas may include other work done
 * meanwhile.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Turbine;
using Turbine.Diagnostics;
using Turbine.Logging;
using Turbine.Resources;
using Turbine.Threading.Deferrable;
using UnityEngine;
using ILogger = Turbine.Logging.ILogger;

namespace Turbine.Assets.Diagnostics
{
	public class ProfiledAssetBundleManager : IAssetBundleManager
	{
		/// <summary>
		/// Arguments are: 0 header, 1 duration, 2-4 resident before, after and delta, 5-7 virtual
		/// before, after and delta, 8 joined ids. The widths keep the columns aligned across lines.
		/// </summary>
		public const string ReadableFormat = @"{0,28}: {1,8}, Resident {2,16:#,##0} -> {3,16:#,##0} ({4,11:#,##0}), Virtual {5,16:#,##0} -> {6,16:#,##0} ({7,11:#,##0}) {8}";
		/// <summary>
		/// Same argument order as ReadableFormat, without padding or number grouping, for machine
		/// parsing.
		/// </summary>
		public const string CsvFormat = @"{0},{1},{2},{3},{4},{5},{6},{7},{8}";
		/// <summary>
		/// The constructor does not read options.LogFormat, so switching to CsvFormat means setting
		/// this property.
		/// </summary>
		public string LogFormat { get; set; } = ReadableFormat;

		public ProfiledAssetBundleManager(IAssetBundleManager previousAssetBundleManager, ProfiledAssetBundleManagerOptions options, IProcessInfo processInfo, ILogManager logManager)
		{
			Guard.Argument.IsNotNull(previousAssetBundleManager, nameof(previousAssetBundleManager));
			Guard.Argument.IsNotNull(options, nameof(options));
			Guard.Argument.IsNotNull(processInfo, nameof(processInfo));

			this.previousAssetBundleManager = previousAssetBundleManager;
			this.options = options;
			this.processInfo = processInfo;
			logManager = logManager.EnsureInstance();
			// A null or empty LoggerName uses a logger named for this type.
			logger = String.IsNullOrEmpty(options.LoggerName) ? logManager.GetLogger<ProfiledAssetBundleManager>() : logManager.GetLogger(options.LoggerName);
		}

		public IDictionary<ResourceId, AssetBundle> LoadedAssetBundles
		{
			get { return previousAssetBundleManager.LoadedAssetBundles; }
		}
		/// <summary>
		/// Handlers are attached to the wrapped manager itself, so subscribing through the wrapper
		/// or directly reaches the same event.
		/// </summary>
		public event EventHandler<AssetBundleLoadedEventArgs> AssetBundleLoaded
		{
			add { previousAssetBundleManager.AssetBundleLoaded += value; }
			remove { previousAssetBundleManager.AssetBundleLoaded -= value; }
		}
		public event EventHandler<AssetBundleEventArgs> AssetBundleUnloaded
		{
			add { previousAssetBundleManager.AssetBundleUnloaded += value; }
			remove { previousAssetBundleManager.AssetBundleUnloaded -= value; }
		}
		public ILogger Logger
		{
			get { return previousAssetBundleManager.Logger; }
		}
		public IResourceDatabase ResourceDatabase
		{
			get { return previousAssetBundleManager.ResourceDatabase; }
		}
		public IResourceManager ResourceManager
		{
			get { return previousAssetBundleManager.ResourceManager; }
		}
		public IResourceResidencyManager ResourceResidencyManager
		{
			get { return previousAssetBundleManager.ResourceResidencyManager; }
		}

		/// <summary>
		/// The stopwatch and memory snapshot are taken before delegating, so the measurement
		/// includes any synchronous work the wrapped manager does.
		/// </summary>
		public IPromise<IEnumerable<AssetBundle>> LoadAssetBundlesDeferred(IEnumerable<ResourceId> requests, Int32 priority, CancellationToken? cancellationToken)
		{
			var stopwatch = new Stopwatch();
			stopwatch.Start();
			var previousResidentSize = processInfo.ResidentBytes;
			var previousVirtualSize = processInfo.VirtualBytes;

			// The Always callback runs on success and on failure. The requests sequence is
			// captured and enumerated again when the line is logged.
			return previousAssetBundleManager.LoadAssetBundlesDeferred(requests, priority, cancellationToken)
				.Always((_, exc) =>
					{
						LogDeltaInfo("LoadAssetBundlesDeferred", stopwatch.Elapsed, previousResidentSize, processInfo.ResidentBytes, previousVirtualSize, processInfo.VirtualBytes, requests);
					});
		}

		public IPromise<IEnumerable<UnityEngine.Object>> LoadAssetsDeferred(IEnumerable<AssetLoadRequest> requests, CancellationToken? cancellationToken)
		{
			var stopwatch = new Stopwatch();
			stopwatch.Start();
			var previousResidentSize = processInfo.ResidentBytes;
			var previousVirtualSize = processInfo.VirtualBytes;

			return previousAssetBundleManager.LoadAssetsDeferred(requests, cancellationToken)
				.Always((_, exc) =>
					{
						// Only the resource ids of the asset requests are logged.
						LogDeltaInfo("LoadAssetsDeferred", stopwatch.Elapsed, previousResidentSize, processInfo.ResidentBytes, previousVirtualSize, processInfo.VirtualBytes, requests.Select(alr => alr.ResourceId));
					});
		}

		public IPromise UnloadAssetBundlesDeferred(IEnumerable<ResourceId> requests, Boolean disposeAll, CancellationToken? cancellationToken)
		{
			var stopwatch = new Stopwatch();
			stopwatch.Start();
			var previousResidentSize = processInfo.ResidentBytes;
			var previousVirtualSize = processInfo.VirtualBytes;

			// The non-generic promise's Always callback receives only the exception.
			return previousAssetBundleManager.UnloadAssetBundlesDeferred(requests, disposeAll, cancellationToken)
				.Always(exc =>
				{
					LogDeltaInfo("UnloadAssetBundlesDeferred", stopwatch.Elapsed, previousResidentSize, processInfo.ResidentBytes, previousVirtualSize, processInfo.VirtualBytes, requests);
				});
		}

		/// <summary>
		/// Ids are sorted case-insensitively with the invariant culture, then joined with the
		/// configured separator. For example, resident memory going from 100 to 250 logs a delta of
		/// 150, and ids "b","A" log as "A,b".
		/// </summary>
		private void LogDeltaInfo(String header, TimeSpan duration, Int64 previousResidentSize, Int64 residentSize, Int64 previousVirtualSize, Int64 virtualSize, IEnumerable<ResourceId> resourceIds)
		{
			logger.Info(LogFormat, header, duration, previousResidentSize, residentSize, residentSize - previousResidentSize, previousVirtualSize, virtualSize, virtualSize - previousVirtualSize, String.Join(options.ResourceIdSeparator, resourceIds.Select(r => r.Value).OrderBy(r => r, StringComparer.InvariantCultureIgnoreCase).ToArray()));
		}

		/// <summary>
		/// Set once in the constructor and guarded against null there.
		/// </summary>
		private IAssetBundleManager previousAssetBundleManager;
		private ProfiledAssetBundleManagerOptions options;
		private IProcessInfo processInfo;
		private ILogger logger;
	}
}
