/*
 * Tracks one make-resident request while its resources are handed out and finished one at a time.
 * TryGetNextResource pulls the next metadata from a lazily created enumerator and counts it as
 * pending. GetResidentPathDeferred then runs each item through ItemStarted, path retrieval with
 * progress, and ItemCompleted. The request's promise succeeds once the enumerator is exhausted and
 * the pending count reaches zero, and it fails on the first item failure. RequestStateComparer
 * orders states for RequestQueue.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Turbine;
using Turbine.Logging;
using Turbine.Threading.Deferrable;

namespace Turbine.Resources.ResidencyManagerInternals
{
	internal abstract class RequestState
	{
		object syncLock = new object();
		System.Diagnostics.Stopwatch totalTimeStopwatch = new System.Diagnostics.Stopwatch();
		/// <summary>
		/// Set once no further resources will be handed out, on exhaustion or failure. Unlike
		/// HasCompleted, the promise may still be pending.
		/// </summary>
		bool hasCompleted;
		/// <summary>
		/// Resources handed out by TryGetNextResource whose chain has not yet finished
		/// successfully.
		/// </summary>
		int pendingResidencyRequests;
		IEnumerator<IResourceMetadata> resourceEnumerator;
		int currentResourceIndex;

		static int nextRequestId;
		int requestId;
		int resourcesAlreadyResident;
		int resourcesMadeResident;
		long resourceBytesMadeResident;

		public RequestState(MakeResourcesResidentRequestBase request, ILogger logger)
		{
			Guard.Argument.IsNotNull(request, "request");

			// Sequential id that tags this request's log lines.
			this.requestId = ++nextRequestId;
			this.Request = request;
			this.Logger = logger;
			this.SubmittedTime = DateTime.Now;
			this.Deferred = new Deferred();
			this.totalTimeStopwatch = new System.Diagnostics.Stopwatch();
			this.totalTimeStopwatch.Start();
		}

		protected abstract IEnumerator<IResourceMetadata> CreateEnumerator();

		protected ILogger Logger { get; private set; }
		public int RequestId { get { return requestId; } }
		public MakeResourcesResidentRequestBase Request { get; private set; }
		public virtual bool IsBackgroundRequest { get { return false; } }
		public DateTime SubmittedTime { get; private set; }
		private Deferred Deferred { get; set; }
		public IPromise Promise { get { return Deferred.Promise; } }
		public bool HasCompleted { get { return Deferred.Promise.IsCompleted; } }
		public MakeResourcesResidentProgress Progress { get; protected set; }

		public bool TryGetNextResource(out IResourceMetadata resourceMetadata, out int resourceIndex)
		{
			lock (syncLock)
			{
				// The enumerator is created on first use and is not recreated after Fail has set
				// hasCompleted and cleared it.
				if (!hasCompleted && resourceEnumerator == null)
				{
					resourceEnumerator = CreateEnumerator();
				}

				if (hasCompleted || !resourceEnumerator.MoveNext())
				{
					hasCompleted = true;

					// With nothing in flight the request finishes here; otherwise the completion
					// of the last pending item calls Succeed.
					if (pendingResidencyRequests == 0)
					{
						Succeed();
					}

					resourceMetadata = null;
					resourceIndex = -1;
					return false;
				}

				Interlocked.Increment(ref pendingResidencyRequests);
				resourceMetadata = resourceEnumerator.Current;
				resourceIndex = currentResourceIndex++;
				Logger.Trace("[{0,3}] TryGetNextResource: {1}, Index: {2}, Pending: {3}", requestId, resourceMetadata.ResourceId, resourceIndex, pendingResidencyRequests);
				return true;
			}
		}

		private void Succeed()
		{
			// Both the end of enumeration and the last item's completion can reach this. Checking
			// the promise before and after taking the lock makes a second caller return without
			// settling it again.
			if (HasCompleted) return;
			lock (syncLock)
			{
				if (HasCompleted) return;
				resourceEnumerator = null;

				totalTimeStopwatch.Stop();
				this.Deferred.Succeed();

				// Requests where nothing needed downloading log at Debug, and the others log at
				// Info.
				if (resourcesMadeResident == 0)
				{
					Logger.Debug("[{0,3}] {1} already resident. {2} resource{3}, {4:n0} byte{5} made resident in {6}.",
						requestId, resourcesAlreadyResident, resourcesMadeResident, StringUtils.Pluralize(resourcesMadeResident),
						resourceBytesMadeResident, StringUtils.Pluralize(resourceBytesMadeResident), totalTimeStopwatch.Elapsed);
				}
				else
				{
					Logger.Info("[{0,3}] {1} already resident. {2} resource{3}, {4:n0} byte{5} made resident in {6}.",
						requestId, resourcesAlreadyResident, resourcesMadeResident, StringUtils.Pluralize(resourcesMadeResident),
						resourceBytesMadeResident, StringUtils.Pluralize(resourceBytesMadeResident), totalTimeStopwatch.Elapsed);
				}
			}
		}

		public void Notify(object progress)
		{
			Deferred.Notify(progress);
		}

		public void Fail(Exception exc)
		{
			if (HasCompleted) return;
			lock (syncLock)
			{
				if (HasCompleted) return;
				Logger.Error("[{0,3}] Failed: {1}", RequestId, exc);
				// Setting hasCompleted stops TryGetNextResource from handing out more resources.
				hasCompleted = true;
				resourceEnumerator = null;
				Deferred.Fail(exc);
			}
		}

		public IPromise GetResidentPathDeferred(IResourceInfo resourceInfo, int resourceIndex)
		{
			// A request without a token gets default(CancellationToken), which is never cancelled.
			CancellationToken cancellationToken = Request.CancellationToken ?? default(CancellationToken);
			return Deferred.StartWaitFor(() =>
			{
				// Without an ItemStarted callback, an already successful promise lets the chain
				// continue at once.
				return Request.ItemStarted?.Invoke(resourceInfo.Metadata, resourceIndex, cancellationToken) ?? Turbine.Threading.Deferrable.Promise.Success;
			})
			.ThenWaitFor(() =>
			{
				// An already-resident resource is counted as such (no path is passed, so the stats
				// take the already-resident branch), but its path is still fetched so
				// ItemCompleted receives it.
				if (resourceInfo.IsResident)
				{
					Logger.Debug("[{0,3}] Already resident: {1}", requestId, resourceInfo.Metadata.ResourceId);
					CompleteGetResidentPathDeferred(resourceInfo);
					return resourceInfo.GetResidentPathDeferred(cancellationToken);						
				}

				long bytesMadeResident = 0;
				var sizedResourceMetadata = resourceInfo.Metadata as IResourceMetadataWithSize;
				// Zero when the metadata has no size, which turns off the upper-bound check below.
				long expectedBytes = sizedResourceMetadata?.Size ?? 0;
				Logger.Trace("[{0,3}] Starting request to make \"{1}\" resident.", requestId, resourceInfo.Metadata.ResourceId);

				// The lambda captures the bytesMadeResident variable, not its current value, so it
				// sees the last total the progress handler stored and adds only the unreported
				// remainder.
				var deferred = resourceInfo.GetResidentPathDeferred(cancellationToken)
					.Always((path, exc) => CompleteGetResidentPathDeferred(resourceInfo, path, exc, bytesMadeResident));

				if (Progress != null)
				{
					deferred = deferred.Progress((IMakeResourceResidentProgress subProgress) =>
					{
						try
						{
							// ResidentBytes is cumulative; reports of 300 then 700 become deltas
							// of 300 and 400 for the aggregate progress.
							var delta = subProgress.ResidentBytes - bytesMadeResident;
							bytesMadeResident = subProgress.ResidentBytes;
							Guard.State.IsTrue(expectedBytes == 0 || bytesMadeResident <= expectedBytes, "Bytes made resident has exceeded the expected bytes.");
							Guard.State.IsTrue(delta >= 0, "Delta for bytes made resident was less than 0.");
							Progress.AddResidentBytes(delta);
							Deferred.Notify(Progress.ReadOnlyView);
						}
						catch (Exception e)
						{
							// Progress errors are only logged, so they do not fail the resource
							// retrieval.
							Logger.Error("[{0,3}] Failed to update progress: {1}", requestId, e);
						}
					});
				}

				return deferred;
			})
			.ThenWaitFor(path =>
			{
				return Request?.ItemCompleted?.Invoke(resourceInfo.Metadata, resourceIndex, path, cancellationToken) ?? Turbine.Threading.Deferrable.Promise.Success;
			})
			.Always(exc =>
			{
				try
				{
					if (exc != null)
					{
						// One failed item fails the whole request.
						Fail(exc);
					}
					else
					{
						Interlocked.Decrement(ref pendingResidencyRequests);
						Logger.Trace("[{0,3}] Pending requests: {1}", requestId, pendingResidencyRequests);
						// Example: with three items, the fourth TryGetNextResource call sets
						// hasCompleted while two may still be pending; the last of those to finish
						// brings the count to zero and succeeds.
						if (hasCompleted && pendingResidencyRequests == 0)
						{
							Succeed();
						}
					}
				}
				catch (Exception e)
				{
					Logger.Error("[{0,3}] An error occured completing make resident of {1}: {2}", requestId, resourceInfo.Metadata.ResourceId, e);
				}
			});
		}

		private void CompleteGetResidentPathDeferred(IResourceInfo resourceInfo, string path = null, Exception exception = null, long bytesMadeResident = 0)
		{
			try
			{
				if (exception != null)
				{
					// Failed to make resident.
					Logger.Error("[{0,3}] Getting resident path of resource \"{1}\" failed: {2}.", requestId, resourceInfo.Metadata.ResourceId, exception);
				}
				else if (path != null)
				{
					// Made resident: We may not have any bytesMadeResident reports.  Calculate the unreported bytes made resident. (e.g. HTTP/CachedHTTP)
					Interlocked.Increment(ref resourcesMadeResident);
					// The byte total is taken from the file length at the returned path, because
					// some providers never report progress.
					resourceBytesMadeResident += new System.IO.FileInfo(path).Length;
					Logger.Info("[{0,3}] Made resident: {1}", requestId, resourceInfo.Metadata.ResourceId);
				}
				else
				{
					// Already resident
					Interlocked.Increment(ref resourcesAlreadyResident);
				}
			}
			catch (Exception e)
			{
				Logger.Error("[{0,3}] Failed to update stats: {1}", requestId, e);
				throw;
			}

			if (Progress != null)
			{
				try
				{
					// Resource completion.
					Progress.AddResidentResource();

					var sizedMetadata = resourceInfo.Metadata as IResourceMetadataWithSize;
					if (sizedMetadata == null)
					{
						Progress.AddResidentResourceWithUnknownSizes();
					}
					else
					{
						// Adds whatever progress did not report: for Size 1000 with 600 bytes
						// reported, 400 is added here, so the total reaches 1000.
						var delta = sizedMetadata.Size - bytesMadeResident;
						Guard.State.IsTrue(delta >= 0, "Remaining delta for bytes made resident was less than 0.");
						Progress.AddResidentBytes(delta);
					}

					Deferred.Notify(Progress.ReadOnlyView);
				}
				catch (Exception e)
				{
					Logger.Error("[{0,3}] Failed to finalize progress: {1}", requestId, e);
				}
			}
		}
	}

	/// <summary>
	/// Sorts ascending for RequestQueue, which serves from the tail. Background states sort before
	/// the others and are therefore served last. Among the others, a larger Priority is served
	/// first, and at equal priority the oldest submission is served first.
	/// </summary>
	internal class RequestStateComparer : IComparer<RequestState>
	{
		public static IComparer<RequestState> Default = new RequestStateComparer();

		public int Compare(RequestState x, RequestState y)
		{
			bool isBackgroundRequestState = x is BackgroundRequestState;
			bool isOtherBackgroundRequestState = y is BackgroundRequestState;

			int result;
			result = isOtherBackgroundRequestState.CompareTo(isBackgroundRequestState);
			if (result != 0) return result;

			if (!isBackgroundRequestState)
			{
				// Every state that is not a BackgroundRequestState is treated as a
				// ResourcesRequestState so that its Priority can be read.
				var resourcesRequestState = (ResourcesRequestState)x;
				var otherResourcesRequestState = (ResourcesRequestState)y;

				result = resourcesRequestState.Request.Priority.CompareTo(otherResourcesRequestState.Request.Priority);
				if (result != 0) return result;
			}

			// Newest first
			return y.SubmittedTime.CompareTo(x.SubmittedTime);
		}
	}
}
