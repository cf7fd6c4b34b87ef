/*
 * Runs a WWW transfer, made by a subclass, as a coroutine that is stepped once per frame, and
 * reports its progress through byte-count and percent events. OnDownload creates the WWW, polls
 * isDone each frame and fires both events only when BytesDownloaded has changed since the last
 * check. It then stores a DownloadException if the WWW reports an error. While in flight,
 * BytesDownloaded is estimated from ExpectedSize and the WWW progress; once done it is the WWW's
 * real byte count, unless a subclass turns that off. The WWW is disposed when the request
 * completes and when the request is disposed.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Turbine.Net.Downloads
{
	public abstract class BaseWwwDownloadRequest : DownloadRequest, IDownloadRequestWithBytesDownloaded, IDownloadRequestWithProgress
	{
		#region Constructors

		protected BaseWwwDownloadRequest() : base()
		{
		}

		#endregion

		#region Methods

		/// <summary>
		/// Called once at the start of OnDownload; the result is kept in WwwDownloader for the
		/// progress properties and for disposal.
		/// </summary>
		protected abstract WWW CreateWww();

		#endregion

		#region Fields

		#endregion

		#region Properties

		protected WWW WwwDownloader { get; private set; }

		#endregion

		#region Override DownloadRequest Members

		protected override void OnDisposed()
		{
			this.WwwDownloader.SafeDispose();
			this.WwwDownloader = null;
        }

		protected override IEnumerator OnDownload(DownloadContext context)
		{
			this.WwwDownloader = this.CreateWww();

			// enumerate every frame until the operation is done
			var lastBytesDownloaded = 0L;
			// The closure shares lastBytesDownloaded across frames, so events fire only on change:
			// with 0 last seen and 400 now, Delta is 400 and the next check compares against 400.
			var fireProgressEvents = new Action(() =>
			{
				if (lastBytesDownloaded != this.BytesDownloaded)
				{
					var delta = this.BytesDownloaded - lastBytesDownloaded;
					// Total is the expected size, not the bytes received so far; Delta is the
					// increase since the last event.
					var byteDownloadedEventArgs = new BytesDownloadedEventArgs(this.ExpectedSize, delta);

					lastBytesDownloaded = this.BytesDownloaded;
					this.OnBytesDownloadedChanged(byteDownloadedEventArgs);
					this.OnPercentDownloadedChanged(EventArgs.Empty);
				}
			});
			while (!WwwDownloader.isDone)
			{
				fireProgressEvents();
				yield return null;
			}

			// On error the final progress events are skipped; the stored Exception makes
			// EndDownload raise Failed instead of Succeeded.
			if (!String.IsNullOrEmpty(this.WwwDownloader.error))
			{
				this.Exception = new DownloadException(this.WwwDownloader.error);
				yield break;
			}

			// One last check after isDone, because BytesDownloaded switches from the estimate to
			// the final count and that jump would otherwise go unreported.
			fireProgressEvents();
		}

		protected override void OnCompleted(EventArgs args)
		{
			base.OnCompleted(args);

			this.WwwDownloader.SafeDispose();
		}

		#endregion

		#region Implementation of IDownloadRequestWithBytesDownloaded

		public long BytesDownloaded
		{
			get
			{
				if (this.WwwDownloader is null)
					return 0L;
				
				if (this.WwwDownloader.isDone)
				{
					// A subclass returning false reports ExpectedSize as the finished count
					// instead of the WWW's own figure.
					if (!this.CanUseBytesDownloaded)
					{
						return ExpectedSize;
					}

					return this.WwwDownloader.bytesDownloaded;
				}

				// ExpectedSize is 0 by default, so progress can't be scaled and 0 is reported
				// until the transfer finishes.
				if (this.ExpectedSize <= 0)
				{
					return 0L;
				}

				// Example: ExpectedSize 1000 and progress 0.25 give 250.
				return (long)(ExpectedSize * this.WwwDownloader.progress);
            }
		}

		public virtual long ExpectedSize
		{
			get
			{
				return 0L;
			}
		}

		public event EventHandler<BytesDownloadedEventArgs> BytesDownloadedChanged;

		protected virtual void OnBytesDownloadedChanged(BytesDownloadedEventArgs e)
		{
			this.BytesDownloadedChanged?.Invoke(this, e);
		}

		/// <summary>
		/// Checked only after the WWW is done; see BytesDownloaded.
		/// </summary>
		protected virtual bool CanUseBytesDownloaded
		{
			get
			{
				return true;
			}
		}

		#endregion

		#region Implementation of IDownloadRequestWithProgress

		public float PercentDownloaded
		{
			get
			{
				if (this.WwwDownloader is null)
				{
					return 0;
				}
				return this.WwwDownloader.progress;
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
