using System;
using System.IO;
using System.Net;
using Newtonsoft.Json.Linq;
using static Turbine.Guard;
using Turbine.Json;
using Turbine.Logging;
using Turbine.Net;
using Turbine.Threading.Deferrable;

namespace Turbine.Mgp.LogUpload
{
	/// <summary>Provides methods for creating requests to the MGP log upload service.</summary>
	/// <seealso cref="ILogUploadService"/>.
	/// <seealso cref="MgpService"/>.
	public class LogUploadService : MgpService, ILogUploadService
	{
		private const string LogUploadEndpoint = "/v1/log";

		/// <summary>Gets the options of the log upload service.</summary>
		public LogUploadServiceOptions Options { get; }

		/// <summary>Gets the URI for the log upload service.</summary>
		/// <value>A URI expressing the location of the log upload service.</value>
		protected Uri LogUploadServiceLocation => ServiceLocator["logupload"];

		/// <summary>Initializes a new instance of the <see cref="LogUploadService"/> type.</summary>
		/// <param name="options">Contains the options of the MGP log upload service.</param>
		/// <param name="logManager">Logs output.</param>
		/// <param name="webRequestFactory">Creates web requests.</param>
		/// <param name="serviceLocator">Provides methods for querying the service locator.</param>
		/// <exception cref="ArgumentNullException">
		/// <paramref name="options"/> is <c>null</c>. 
		/// <paramref name="logManager"/> is <c>null</c>.
		/// <paramref name="webRequestFactory"/> is <c>null</c>.
		/// <paramref name="serviceLocator"/> is <c>null</c>.
		/// </exception>
		public LogUploadService(LogUploadServiceOptions options, ILogManager logManager, IWebRequestFactory webRequestFactory, IMgpServiceLocator serviceLocator)
			: base(options, logManager, webRequestFactory, serviceLocator)
		{
			Argument.IsNotNull(options, nameof(options));

			Options = options;
		}

		/// <summary>Uploads the log entries in the given request to the MGP log upload service.</summary>
		/// <param name="logUploadRequest">A log upload request.</param>
		/// <returns>A promise of a request completion.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="logUploadRequest"/> is <c>null</c>.</exception>
		public IPromise UploadLog(LogUploadRequest logUploadRequest)
		{
			Argument.IsNotNull(logUploadRequest, nameof(logUploadRequest));

			// The service works on a sealed clone, so the caller can keep editing or reuse its own
			// request while the upload is still running.
			var sealedRequest = logUploadRequest.Clone();
			sealedRequest.Seal();

			// Assigned in the first step and read in the second, which lets both steps share one
			// request.
			IWebRequest webRequest = null;

			var promise = Deferred
				.StartWaitFor(() =>
				{
					// The location is looked up inside the deferred step, so a failed lookup
					// becomes a rejected promise instead of an exception thrown by UploadLog.
					var logEndpointUri = new Uri(LogUploadServiceLocation, LogUploadEndpoint);

					webRequest = WebRequestFactory.Create(logEndpointUri);
					webRequest.Method = "POST";

					return webRequest.GetRequestStreamDeferred();
				})
				.ThenWaitFor(requestStream =>
				{
					// The body is built from the sealed clone, so only the opted-in properties
					// (logs, session_id, unauthenticated_player_id) are written, plus the two
					// fields added next.
					var json = JObject.FromObject(sealedRequest);
					// Client version and device hash come from the options at send time, not from
					// the request, so they are the same for every upload made by this service.
					json["client_version"] = Options.ClientVersion;
					json["hash"] = Options.DeviceHash;

					JsonSerializer.ToStream(requestStream, json, false);

					return webRequest.GetResponseDeferred();
				})
				.Then((IWebResponse response) => { });

			// Every failure, including ones from the location lookup and the request stream, goes
			// through the service error lookup and comes back as a LogUploadException with the
			// first exception kept as the inner one.
			return promise.CatchAndWaitFor(exc =>
				GetMgpServiceError(exc)
					.Then(mgpServiceError =>
					{
						switch (mgpServiceError.StatusCode)
						{
							case HttpStatusCode.BadRequest:
								throw new LogUploadException(mgpServiceError, "Failed to upload log. The request was not valid.", exc);

							case HttpStatusCode.NotFound:
								throw new LogUploadException(mgpServiceError, "Failed to upload log. The requested player was not found.", exc);

							// A 500 and a 503 get the same message.
							case HttpStatusCode.InternalServerError:
							case HttpStatusCode.ServiceUnavailable:
								throw new LogUploadException(mgpServiceError, "Failed to upload log. An internal server error occurred.", exc);

							default:
								throw new LogUploadException(mgpServiceError, "Failed to upload log.", exc);
						}
					})
			);
		}
	}
}
