/*
 * Groups several requests and runs them through the context's download service as one request that
 * finishes only when every member has completed. OnDownload subscribes to each member's Completed
 * event, hands the whole list to the service, then yields once per frame until CompletedRequests
 * reaches the member count. After that it sets Exception if any member failed. OnDownloadCompleted
 * counts completions and, unless ContinueOnFailure is set, cancels members still queued after a
 * failure. It ends those members with an exception and counts them so the wait can finish.
 * Progress is completed members over total.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Turbine.Net.Downloads
{
    public class DownloadRequestBatch : DownloadRequest, IDownloadRequestWithProgress
    {
        /// <summary>
        /// Returns false where the base returns true; the members handed to the service keep their
        /// own setting.
        /// </summary>
        protected internal override bool UsesConcurrencySlot
        {
            get
            {
                return false;
            }
        }

        public IList<DownloadRequest> DownloadRequests { get; }

        public int CompletedRequests { get; private set; }

        public bool ContinueOnFailure { get; set; }

        private DownloadContext DownloadContext { get; set; }

        public DownloadRequestBatch(params DownloadRequest[] downloadRequests) : this(downloadRequests.ToList()) {}

        public DownloadRequestBatch(IEnumerable<DownloadRequest> downloadRequests) : base()
        {
            Guard.Argument.IsNotNull(downloadRequests, "downloadRequests");

            var downloadRequestList = downloadRequests.ToList();
            // An empty batch is rejected, which also keeps PercentDownloaded from dividing by
            // zero.
            Guard.Argument.IsTrue(downloadRequestList.Any(), "downloadRequests", "Download request does not contain any items.");

            this.ContinueOnFailure = false;
            this.DownloadRequests = new ReadOnlyCollection<DownloadRequest>(downloadRequestList);
            foreach (var downloadRequest in this.DownloadRequests)
            {
                // Priority starts at 0, so the result is the lowest of 0 and the members'
                // priorities: members at 5 and 3 give 0, members at -2 and 4 give -2.
                this.Priority = Math.Min(this.Priority, downloadRequest.Priority);
            }
        }

        public string Title { get; set; }

        public override string Description
        {
            get
            {
                // A set Title takes precedence over the generated text built from the member
                // count.
                return this.Title ?? $"Batch download of {this.DownloadRequests.Count} request{this.DownloadRequests.Count.Pluralize()}.";
            }
        }

        protected override IEnumerator OnDownload(DownloadContext context)
        {
            Guard.Argument.IsNotNull(context.DownloadService, "DownloadService", $"Context does not have a download service associated with it.");

            this.CompletedRequests = 0;
            // Kept so OnDownloadCompleted can reach the service to cancel queued members.
            this.DownloadContext = context;
            foreach (var downloadRequest in this.DownloadRequests)
            {
                // Subscribing before calling Download means a member that completes during that
                // call is still counted.
                downloadRequest.Completed += OnDownloadCompleted;
            }
            context.DownloadService.Download(this.DownloadRequests);

            // The count rises only through OnDownloadCompleted, once per member that completes or
            // is cancelled.
            while (this.CompletedRequests < this.DownloadRequests.Count)
            {
                yield return null;
            }

            // Example: if 2 of 5 members failed, Exception reports 2 failures and the batch itself
            // ends as failed.
            var failedRequests = DownloadRequests.Where(downloadRequest => downloadRequest.HasFailed).Select(downloadRequest => true);
            if (failedRequests.Any())
            {
                var failed = failedRequests.Count();
                this.Exception = new Exception($"{failed} request{failed.Pluralize()} failed to download.");
            }

            this.DownloadContext = null;
        }

        private void OnDownloadCompleted(object sender, EventArgs e)
        {
            var downloadRequest = sender as DownloadRequest;
            // Unsubscribing means each member is counted once.
            downloadRequest.Completed -= OnDownloadCompleted;

            ++this.CompletedRequests;

            if (!this.ContinueOnFailure)
            {
                if (downloadRequest.HasFailed)
                {
                    // Cancel the rest of the batch if a single request failed and "continue on failure" is set to false.
                    if (this.DownloadContext.DownloadService != null)
                    {
                        // The query is lazy, so it is evaluated when TryCancelDownload enumerates
                        // it and picks members still in the Queued state at that moment.
                        var remainingDownloadRequests = this.DownloadRequests.Where(unprocessedDownloadRequest => unprocessedDownloadRequest.State == DownloadRequestState.Queued);
                        var exception = new Exception("Batch download request aborted due to previous failures.");
                        var abortedDownloadRequests = this.DownloadContext.DownloadService.TryCancelDownload(remainingDownloadRequests);
                        foreach (var abortedDownloadRequest in abortedDownloadRequests)
                        {
                            // Counted here because the handler is removed first, so the Completed
                            // event that EndDownload raises doesn't reach this method again.
                            ++this.CompletedRequests;
                            abortedDownloadRequest.Completed -= OnDownloadCompleted;
                            abortedDownloadRequest.EndDownload(exception);
                        }
                    }
                }
            }

            this.OnPercentDownloadedChanged(EventArgs.Empty);
        }

        #region Implementation of IDownloadRequestWithProgress

        public float PercentDownloaded
        {
            get
            {
                // Example: 3 of 4 members completed gives 0.75.
                return ((float)this.CompletedRequests) / this.DownloadRequests.Count;
            }
        }

        public event EventHandler<EventArgs> PercentDownloadedChanged;

        protected virtual void OnPercentDownloadedChanged(EventArgs e)
        {
            this.PercentDownloadedChanged?.Invoke(this, e);
        }

        #endregion
    }
}
