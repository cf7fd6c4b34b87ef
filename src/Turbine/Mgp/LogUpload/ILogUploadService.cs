using System;
using static Turbine.Guard;
using Turbine.Threading.Deferrable;

namespace Turbine.Mgp.LogUpload
{
	/// <summary>
	/// Convenience overloads over ILogUploadService that build the request on the caller's behalf.
	/// </summary>
	public static class ILogUploadServiceExtensions
	{
		/// <summary>Uploads the log entries in the given file to the MGP log upload service.</summary>
		/// <param name="uploadService">A log upload service.</param>
		/// <param name="playerId">The identifier of the player to which the log belongs.</param>
		/// <param name="sessionId">The currently active session identifier.</param>
		/// <param name="path">The path of the file to log.</param>
		/// <returns>A promise of a request completion.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="uploadService"/> is <c>null</c>.</exception>
		public static IPromise UploadLog(this ILogUploadService uploadService, Guid playerId, string sessionId, string path)
		{
			// The file is read only after this check, so a null service fails before any disk
			// access.
			Argument.IsNotNull(uploadService, nameof(uploadService));

			// The whole file is read synchronously before the upload starts; each line becomes one
			// log message, and a missing or unreadable file throws here rather than through the
			// promise.
			return uploadService.UploadLog(new LogUploadRequest
			{
				PlayerId = playerId,
				SessionId = sessionId,
				LogMessages = System.IO.File.ReadAllLines(path)
			});
		}
	}

	/// <summary>Providers methods for creating requests to the MGP log upload service.</summary>
	public interface ILogUploadService
	{
		/// <summary>Uploads the log entries in the given request to the MGP log upload service.</summary>
		/// <param name="request">A log upload request.</param>
		/// <returns>A promise of a request completion.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="request"/> is <c>null</c>.</exception>
		IPromise UploadLog(LogUploadRequest request);
	}
}
