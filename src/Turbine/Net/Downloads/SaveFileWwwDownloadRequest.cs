/*
 * Downloads a URL through WWW and, once the download succeeds, writes the received bytes to a file
 * path. The base success handling runs first. Then the folder is created, the file is written, and
 * the static DownloadService.FileDownloaded event is raised with the path.
 */
using System;
using System.Collections.Generic;
using System.IO;

using static Turbine.Guard;
using Turbine.IO;
using Turbine.Logging;
using Turbine.Net;
using Turbine.Net.Downloads;
using Turbine.Threading.Tasks;

using UnityEngine;

using WWW = UnityEngine.WWW;

namespace Turbine.Net.Downloads
{
	public class SaveFileWwwDownloadRequest : WwwDownloadRequest
	{
		private static readonly Turbine.Logging.ILogger Log = LogManager.GetLogger<SaveFileWwwDownloadRequest>();

		public string DestinationPath { get; }

		/// <summary>
		/// Passes null headers; WwwDownloadRequest sends an empty header set in that case.
		/// </summary>
		public SaveFileWwwDownloadRequest(string url, string destinationPath, long expectedSize = 0)
			: this(url, null, destinationPath, expectedSize)
		{ }

		public SaveFileWwwDownloadRequest(string url, Dictionary<string, string> headers, string destinationPath, long expectedSize = 0)
			: base(url, headers, expectedSize)
		{
			Argument.IsNotNullOrEmpty(destinationPath, "destinationPath");
			DestinationPath = destinationPath;
		}

		protected override void OnSucceeded(EventArgs args)
		{
			base.OnSucceeded(args);

			DirectoryUtils.EnsureDirectory(Path.GetDirectoryName(DestinationPath));
			// WriteAllBytes replaces any existing file at this path.
			File.WriteAllBytes(DestinationPath, WwwDownloader.bytes);

			DownloadService.RaiseFileDownloaded(this, new FileDownloadedEventArgs(DestinationPath));

			Log.Trace("Downloaded streaming asset \"{0}\" to \"{1}\".", Url, DestinationPath);
		}
	}
}
