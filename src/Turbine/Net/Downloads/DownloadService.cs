/*
 * Queues download requests and runs them as Unity coroutines, with a cap on how many run at once.
 * Pending requests sit both in a list kept in arrival order, which is exposed read-only, and in a
 * sorted dictionary that decides which request runs next. UpdateActiveDownloads moves requests
 * from pending to active while slots remain. Each request's Completed event leads to
 * FinishDownload, which raises the outcome events, frees the slot and calls UpdateActiveDownloads
 * again. A lazily created shared instance and a static FileDownloaded event let requests report
 * the files they save.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using static Turbine.Guard;
using Turbine.Logging;
using Turbine.Threading.Tasks;

using UnityEngine;
using ILogger = Turbine.Logging.ILogger;
// ReSharper disable CheckNamespace

namespace Turbine.Net.Downloads
{
	public class DownloadService : IDisposable
	{
		[NonSerialized]
		private static ILogger Logger = LogManager.GetLogger<DownloadService>();

		/// <summary>
		/// Changed only through MaxConcurrency, so raising it starts more queued requests right
		/// away.
		/// </summary>
		private int maxConcurrency;

		[NonSerialized]
		private IList<DownloadRequest> pendingDownloadsList;
		[NonSerialized]
		private IList<DownloadRequest> readOnlyPendingDownloadsList;
		[NonSerialized]
		private SortedDictionary<DownloadRequest, int> pendingDownloadRequests;
		[NonSerialized]
		private IList<DownloadRequest> activeDownloads;
		[NonSerialized]
		private IList<DownloadRequest> readOnlyActiveDownloads;

		[NonSerialized]
		private static DownloadService instance;

		/// <summary>
		/// Orders by ascending SystemPriority, then by earlier CreationTime, then by hash code. For
		/// example, requests with priorities 0 and 1 put the 0 request first, and two requests with
		/// equal priority go in creation order.
		/// </summary>
		private class DownloadRequestPriorityComparer : IComparer<DownloadRequest>
		{
			public int Compare(DownloadRequest x, DownloadRequest y)
			{
				int priorityCompare = x.SystemPriority.CompareTo(y.SystemPriority);

				if (priorityCompare != 0)
				{
					return priorityCompare;
				}

				int creationTimeCompare = x.CreationTime.CompareTo(y.CreationTime);

				if (creationTimeCompare != 0)
				{
					return creationTimeCompare;
				}

				return x.GetHashCode().CompareTo(y.GetHashCode());
			}
		}

		/// <summary>
		/// The collections must exist before MaxConcurrency is set, because its setter calls
		/// UpdateActiveDownloads. The field starts at 0, so setting it to a nonzero processor count
		/// runs the setter in full.
		/// </summary>
		private DownloadService()
		{
			Logger.Trace("DownloadService created.");

			pendingDownloadsList = new List<DownloadRequest>();
			readOnlyPendingDownloadsList = new ReadOnlyCollection<DownloadRequest>(this.pendingDownloadsList);
			pendingDownloadRequests = new SortedDictionary<DownloadRequest, int>(new DownloadRequestPriorityComparer());
			activeDownloads = new List<DownloadRequest>();
			readOnlyActiveDownloads = new ReadOnlyCollection<DownloadRequest>(this.activeDownloads);
			MaxConcurrency = SystemInfo.processorCount;
			CurrentConcurrency = 0;

			this.DownloadContext = new DownloadContext();
		}

		~DownloadService()
		{
			Dispose(false);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// The isDisposing flag is not used; Dispose and the finalizer run the same cleanup.
		/// </summary>
		private void Dispose(bool isDisposing)
		{
			this.OnDisposed();
		}

		/// <summary>
		/// Passes every pending and active request to SafeDispose, then empties the tracking
		/// collections.
		/// </summary>
		protected virtual void OnDisposed()
		{
			Logger.Trace("DownloadService disposed.");

			foreach (DownloadRequest downloadRequest in this.PendingDownloadRequests)
			{
				downloadRequest.SafeDispose();
			}

			foreach (DownloadRequest downloadRequest in this.ActiveDownloads)
			{
				downloadRequest.SafeDispose();
			}

			this.pendingDownloadsList.Clear();
			this.pendingDownloadRequests.Clear();
			this.activeDownloads.Clear();
		}

		public int MaxConcurrency
		{
			get
			{
				return maxConcurrency;
			}

			// Assigning the current value does nothing. Any other value is logged outside the
			// editor, and then free slots are filled, so raising the limit starts waiting requests
			// at once.
			set
			{
				if (maxConcurrency == value)
				{
					return;
				}

				maxConcurrency = value;

				if ( ! Application.isEditor)
				{
					Debug.Log(string.Format("Download service MaxConcurrency set to {0}", maxConcurrency));
				}

				UpdateActiveDownloads();
			}
		}

		/// <summary>
		/// Counts only active requests whose UsesConcurrencySlot is true; other requests run
		/// without taking a slot.
		/// </summary>
		public int CurrentConcurrency { get; private set; }

		/// <summary>
		/// Read-only views over the live lists, so callers see later changes but cannot modify the
		/// lists.
		/// </summary>
		public ICollection<DownloadRequest> PendingDownloadRequests { get { return this.readOnlyPendingDownloadsList; } }

		public ICollection<DownloadRequest> ActiveDownloads { get { return this.readOnlyActiveDownloads; } }

		public void Download(DownloadRequest downloadRequest)
		{
			ValidateDownloadRequest(downloadRequest);
			DownloadInternal(downloadRequest);
			UpdateActiveDownloads();
		}

		public void Download(params DownloadRequest[] downloadRequests)
		{
			Download((IEnumerable<DownloadRequest>)downloadRequests);
		}

		/// <summary>
		/// Every request is validated before any is queued, so a request that fails validation
		/// throws before the queue changes. The sequence is enumerated twice, once per loop.
		/// </summary>
		public void Download(IEnumerable<DownloadRequest> downloadRequests)
		{
			Argument.IsNotNull(downloadRequests, "downloadRequests");

			foreach (DownloadRequest downloadRequest in downloadRequests)
			{
				ValidateDownloadRequest(downloadRequest);
			}

			foreach (DownloadRequest downloadRequest in downloadRequests)
			{
				DownloadInternal(downloadRequest);
			}

			UpdateActiveDownloads();
		}

		/// <summary>
		/// Rejects null, a request already pending here, and any request in the Queued, Started or
		/// Downloading state. NotStarted and Completed requests pass, so a finished request can be
		/// queued again.
		/// </summary>
		private void ValidateDownloadRequest(DownloadRequest downloadRequest)
		{
			Argument.IsNotNull(downloadRequest, "downloadRequest");
			Argument.IsTrue( ! this.pendingDownloadRequests.ContainsKey(downloadRequest), "downloadRequest", "Download request already queued.");

			switch (downloadRequest.State)
			{
				case DownloadRequestState.Queued:
					throw new ArgumentException(string.Format("The download request \"{0}\" has already been queued with a download service.", downloadRequest));

				case DownloadRequestState.Started:
				case DownloadRequestState.Downloading:
					throw new ArgumentException(string.Format("The download request \"{0}\" has already started downloading and cannot be added to download service at this time.", downloadRequest));

				case DownloadRequestState.NotStarted:
				case DownloadRequestState.Completed:
					break;

				default:

					break;
			}
		}

		/// <summary>
		/// Marks the request Queued and records it in both pending structures; starting it is left
		/// to UpdateActiveDownloads.
		/// </summary>
		private void DownloadInternal(DownloadRequest downloadRequest)
		{
			downloadRequest.State = DownloadRequestState.Queued;
			this.pendingDownloadsList.Add(downloadRequest);
			this.pendingDownloadRequests.Add(downloadRequest, 1);
		}

		/// <summary>
		/// Returns false for a request that is already running and throws for one that is not
		/// pending here. Otherwise it drops the request from both pending structures and sets it
		/// back to NotStarted.
		/// </summary>
		public bool TryCancelDownload(DownloadRequest downloadRequest)
		{
			if (this.activeDownloads.Contains(downloadRequest))
			{
				return false;
			}

			if ( ! this.pendingDownloadRequests.ContainsKey(downloadRequest))
			{
				throw new ArgumentException(string.Format("The download request \"{0}\" was not requested to download by this download service.", downloadRequest));
			}

			this.pendingDownloadsList.Remove(downloadRequest);
			this.pendingDownloadRequests.Remove(downloadRequest);
			downloadRequest.State = DownloadRequestState.NotStarted;

			return true;
		}

		public IEnumerable<DownloadRequest> TryCancelDownload(params DownloadRequest[] downloadRequests)
		{
			return TryCancelDownload((IEnumerable<DownloadRequest>)downloadRequests);
		}

		/// <summary>
		/// Because this is an iterator, nothing is checked or cancelled until the result is
		/// enumerated, and each request is cancelled as it is reached. Only the requests that were
		/// actually cancelled are yielded.
		/// </summary>
		public IEnumerable<DownloadRequest> TryCancelDownload(IEnumerable<DownloadRequest> downloadRequests)
		{
			Argument.IsNotNull(downloadRequests, "downloadRequests");

			foreach (DownloadRequest downloadRequest in downloadRequests)
			{
				if (TryCancelDownload(downloadRequest))
				{
					yield return downloadRequest;
				}
			}
		}

		/// <summary>
		/// Takes the first key of the sorted dictionary while CurrentConcurrency is below
		/// MaxConcurrency, and stops when no keys are left. Requests that do not use a slot leave
		/// the count unchanged, so the loop keeps starting them. For example, with MaxConcurrency
		/// 2, one slot in use and three slot-using requests pending, one more request starts and
		/// the loop stops at 2.
		/// </summary>
		protected virtual void UpdateActiveDownloads()
		{
			while (this.CurrentConcurrency < this.MaxConcurrency)
			{
				DownloadRequest downloadRequest = this.pendingDownloadRequests.Keys.FirstOrDefault();

				if (downloadRequest == null)
				{
					break;
				}

				// The request leaves the pending structures before it starts, so a failure below
				// cannot leave it queued.
				this.pendingDownloadsList.Remove(downloadRequest);
				this.pendingDownloadRequests.Remove(downloadRequest);

				try
				{
					var downloadRequestEventArgs = new DownloadRequestEventArgs(downloadRequest);
					// Subscribing before the coroutine starts means a Completed event raised
					// during the start still reaches FinishDownload.
					downloadRequest.Completed += this.OnDownloadCompleted;
					this.activeDownloads.Add(downloadRequest);

					if (downloadRequest.UsesConcurrencySlot)
					{
						if (this.CurrentConcurrency >= this.MaxConcurrency)
						{
							Debug.Log("Max concurrency exceeded...");
						}

						this.CurrentConcurrency++;
					}

					this.OnDownloadStarted(downloadRequestEventArgs);
					// The coroutine receives this service's DownloadContext.
					UnityTaskScheduler.StartCoroutine(downloadRequest.BeginDownload(this.DownloadContext));
				}
				catch (Exception exception)
				{
					// FinishDownload runs only if the request reached the active list. That call
					// removes the request, frees its slot and calls this method again to start the
					// next request.
					downloadRequest.EndDownload(exception);

					if (this.activeDownloads.Contains(downloadRequest))
					{
						FinishDownload(downloadRequest);
					}
				}
			}
		}

		/// <summary>
		/// Handles a request's Completed event; the sender is taken to be the request itself.
		/// </summary>
		private void OnDownloadCompleted(object sender, EventArgs e)
		{
			DownloadRequest downloadRequest = sender as DownloadRequest;
			FinishDownload(downloadRequest);
		}

		/// <summary>
		/// Unsubscribes first, so a request is finished once per start. It raises DownloadFailed or
		/// DownloadSucceeded according to HasFailed, then DownloadCompleted. The finally block
		/// removes the request, frees its slot and starts more work even when a handler throws.
		/// </summary>
		private void FinishDownload(DownloadRequest downloadRequest)
		{
			downloadRequest.Completed -= this.OnDownloadCompleted;

			try
			{
				var eventArgs = new DownloadRequestEventArgs(downloadRequest);

				if (downloadRequest.HasFailed)
				{
					OnDownloadFailed(eventArgs);
				}
				else
				{
					OnDownloadSucceeded(eventArgs);
				}

				OnDownloadCompleted(eventArgs);
			}
			finally
			{
				this.activeDownloads.Remove(downloadRequest);

				if (downloadRequest.UsesConcurrencySlot)
				{
					CurrentConcurrency--;
				}

				UpdateActiveDownloads();
			}
		}

		/// <summary>
		/// Created on first access and then kept in the static field.
		/// </summary>
		public static DownloadService Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new DownloadService();
				}

				return instance;
			}
		}

		/// <summary>
		/// Backing delegates for the events below; each On method invokes its delegate only when a
		/// handler is attached.
		/// </summary>
		private EventHandler<DownloadRequestEventArgs> downloadStarted;
		private EventHandler<DownloadRequestEventArgs> downloadSucceeded;
		private EventHandler<DownloadRequestEventArgs> downloadFailed;
		private EventHandler<DownloadRequestEventArgs> downloadCompleted;

		public event EventHandler<DownloadRequestEventArgs> DownloadStarted
		{
			add { this.downloadStarted += value; }
			remove { this.downloadStarted -= value; }
		}

		protected virtual void OnDownloadStarted(DownloadRequestEventArgs args)
		{
			if (this.downloadStarted != null)
			{
				this.downloadStarted(this, args);
			}
		}

		public event EventHandler<DownloadRequestEventArgs> DownloadSucceeded
		{
			add { this.downloadSucceeded += value; }
			remove { this.downloadSucceeded -= value; }
		}

		protected virtual void OnDownloadSucceeded(DownloadRequestEventArgs args)
		{
			if (this.downloadSucceeded != null)
			{
				this.downloadSucceeded(this, args);
			}
		}

		public event EventHandler<DownloadRequestEventArgs> DownloadFailed
		{
			add { this.downloadFailed += value; }
			remove { this.downloadFailed -= value; }
		}

		protected virtual void OnDownloadFailed(DownloadRequestEventArgs args)
		{
			if (this.downloadFailed != null)
			{
				this.downloadFailed(this, args);
			}
		}

		public event EventHandler<DownloadRequestEventArgs> DownloadCompleted
		{
			add { this.downloadCompleted += value; }
			remove { this.downloadCompleted -= value; }
		}

		protected virtual void OnDownloadCompleted(DownloadRequestEventArgs args)
		{
			if (this.downloadCompleted != null)
			{
				this.downloadCompleted(this, args);
			}
		}

		private DownloadContext downloadContext;

		public DownloadContext DownloadContext
		{
			get
			{
				return this.downloadContext;
			}

			// Keeps a two-way link: the old context's DownloadService is cleared and the new
			// context's is set to this service. Assigning the same object does nothing.
			set
			{
				if (ReferenceEquals(this.downloadContext, value))
				{
					return;
				}

				if (this.downloadContext != null)
				{
					this.downloadContext.DownloadService = null;
				}

				this.downloadContext = value;

				if (this.downloadContext != null)
				{
					this.downloadContext.DownloadService = this;
				}
			}
		}

		/// <summary>
		/// Static, so it collects saved-file notices from requests regardless of which service ran
		/// them; SaveFileWwwDownloadRequest raises it through RaiseFileDownloaded.
		/// </summary>
		private static EventHandler<FileDownloadedEventArgs> fileDownloaded;

		public static event EventHandler<FileDownloadedEventArgs> FileDownloaded
		{
			add { fileDownloaded += value; }
			remove { fileDownloaded -= value; }
		}

		private static void OnFileDownloaded(object sender, FileDownloadedEventArgs args)
		{
			if (fileDownloaded != null)
			{
				fileDownloaded(sender, args);
			}
		}

		public static void RaiseFileDownloaded(object sender, FileDownloadedEventArgs args)
		{
			OnFileDownloaded(sender, args);
		}
	}

	/// <summary>
	/// Carries the path of a saved file; a null or empty path is rejected.
	/// </summary>
	public class FileDownloadedEventArgs : EventArgs
	{
		public string Path { get; }

		public FileDownloadedEventArgs(string path)
		{
			Argument.IsNotNullOrEmpty(path, "path");

			Path = path;
		}
	}
}
