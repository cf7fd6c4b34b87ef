/*
 * Uploads local log files by zipping each one in memory, asking the logs endpoint where to store
 * them, then sending each zip with PUT to the address the server returns. UploadLogs builds every
 * zip and its JSON description first, then chains deferred steps: get a session token, POST the
 * description, read the reply, and upload all zips in parallel. A per-call lookup ties each random
 * request key to its zip's hash and stream, and the keys in the reply are looked up in it. A
 * failure at any step becomes a LogsException chosen by HTTP status.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using Ionic.Zip;
using Newtonsoft.Json.Linq;
using static Turbine.Guard;
using Turbine.IO;
using Turbine.Json;
using Turbine.Logging;
using Turbine.Mgp.Accounts;
using Turbine.Net;
using Turbine.Threading.Deferrable;

namespace Turbine.Mgp.Logs
{
  /// <summary>
  /// The concrete <see cref="ILogsService"/> implementation.
  /// Used for opting in to log uploads.
  /// </summary>
  public class LogsService : MgpService, ILogsService
  {
    #region Constants

    /// <summary>
    /// The logs service endpoint.
    /// </summary>
    private const string LogsServiceEndpoint = "/v1/safesign";

    #endregion

    #region Properties

    /// <summary>
    /// Gets the service options.
    /// </summary>
    public LogsServiceOptions Options { get; }

    /// <summary>
    /// Gets or sets the <see cref="IAccountService"/> instance.
    /// </summary>
    public IAccountService AccountService { get; set; }

    /// <summary>
    /// Gets the logs service location (host and port).
    /// </summary>
    protected Uri LogsServiceLocation => this.ServiceLocator["logs"];

    #endregion

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="LogsService" /> class.
    /// </summary>
    /// <param name="options">The service options.</param>
    /// <param name="accountService">The <see cref="IAccountService"/> instance.</param>
    /// <param name="logManager">The <see cref="ILogManager"/> implementation.</param>
    /// <param name="webRequestFactory">The <see cref="IWebRequestFactory"/> implementation.</param>
    /// <param name="serviceLocator">The <see cref="IMgpServiceLocator" /> implementation.</param>
    public LogsService(LogsServiceOptions options, IAccountService accountService, ILogManager logManager, IWebRequestFactory webRequestFactory, IMgpServiceLocator serviceLocator)
      : base(options, logManager, webRequestFactory, serviceLocator)
    {
      Argument.IsNotNull(options, nameof(options));
      Argument.IsNotNull(accountService, nameof(accountService));

      this.Options = options;
      this.AccountService = accountService;
    }

    #endregion

    #region Methods

    public void UploadLogs(string[] logPaths)
    {
      // With no signed-in player, Guid.Empty is used, and it still becomes part of each blob key
      // path.
      Guid playerId = this.AccountService.PlayerId.HasValue ? this.AccountService.PlayerId.Value : Guid.Empty;

      IWebRequest uploadRequest = null;

      Dictionary<string, LogsRequest> zipLookup = new Dictionary<string, LogsRequest>();
      JObject requestJson = new JObject();
      // One MD5 instance is reused for every file, since ComputeHash starts a fresh hash on each
      // call.
      MD5 md5 = MD5.Create();

      foreach (string logPath in logPaths)
      {
        // The stream is not disposed here; it lives on in zipLookup and is closed only after its
        // bytes are copied into the PUT request body.
        MemoryStream zipStream = new MemoryStream();
        using (ZipFile zip = new ZipFile())
        {
          // An empty directory path places the file at the root of the archive.
          zip.AddFile(logPath, "");
          zip.Save(zipStream);
          // Save leaves the position at the end, so the stream is rewound before hashing and again
          // afterwards so the upload reads from the first byte.
          zipStream.Position = 0;
          var md5Hash = GetMd5Hash(md5, zipStream);
          var zipSize = zipStream.Length;
          zipStream.Position = 0;

          var key = Guid.NewGuid().ToString();
          // A 14-digit UTC timestamp, the player id and the file name without its extension, so
          // "game.log" ends as ".../game.zip".
          var blobKey = string.Format("{0}/{1}/{2}.zip", DateTime.UtcNow.ToString("yyyyMMddHHmmss"), playerId, Path.GetFileNameWithoutExtension(logPath));

          // The body has the shape { key: { blobKey: { hash, size } } }, one entry per file, with
          // size in bytes of the zip and hash as base64 MD5.
          requestJson[key] = new JObject();
          requestJson[key][blobKey] = new JObject();
          requestJson[key][blobKey]["hash"] = md5Hash;
          requestJson[key][blobKey]["size"] = zipSize;

          zipLookup[key] = new LogsRequest
          {
            Hash = md5Hash,
            Stream = zipStream
          };
        }
      }

      this.AccountService.GetSessionTokenDeferred().ThenWaitFor(token => 
        Deferred.StartWaitFor<Stream>(() =>
        {
          Uri uri = new Uri(this.LogsServiceLocation, LogsServiceEndpoint);

          uploadRequest = this.WebRequestFactory.Create(uri);
          // The raw session token is sent as the Authorization header.
          uploadRequest.Headers[HttpRequestHeader.Authorization] = token.RawToken;
          uploadRequest.Method = "POST";
          return uploadRequest.GetRequestStreamDeferred();
        }).ThenWaitFor(requestStream =>
        {
          this.JsonSerializer.ToStream(requestStream, requestJson);

          return uploadRequest.GetResponseStreamDeferred();
        }).ThenWaitFor(response =>
        {
          List<IPromise<IWebResponse>> uploadRequests = new List<IPromise<IWebResponse>>();
          foreach (KeyValuePair<string, JToken> result in this.JsonSerializer.Deserialize<JObject>(response))
          {
            LogsRequest zipData = zipLookup[result.Key];
            // Each reply entry holds one object under the blob key, whose "put" property holds the
            // upload URL.
            Uri uri = new Uri((string)result.Value.First.First["put"]);

            // The variable is reused for each PUT, but each pending upload holds its own request
            // through the argument passed to AddStreamToRequest.
            uploadRequest = this.WebRequestFactory.Create(uri);
            // The same base64 hash sent in the POST lets the storage side check the uploaded
            // bytes.
            uploadRequest.Headers[HttpRequestHeader.ContentMd5] = zipData.Hash;
            uploadRequest.Method = "PUT";
            uploadRequests.Add(this.AddStreamToRequest(uploadRequest, zipData.Stream).ThenWaitFor(request =>
            {
              return request.GetResponseDeferred();
            }));
          }

          // Resolves once every PUT has responded; an empty reply gives an empty list.
          return Deferred.WhenAll<IWebResponse>(uploadRequests);
        }).Then(response =>
        {
          return;
        })
        .CatchAndWaitFor(exc =>
        {
          // 400 gets its own message, 500 and 503 share one, and any other status gets a general
          // one.
          return this.GetMgpServiceError(exc).Then(mgpServiceError =>
          {
            switch (mgpServiceError.StatusCode)
            {
              case HttpStatusCode.BadRequest:
                throw new LogsException(mgpServiceError, "Failed to upload logs. The request was not valid.", exc);

              case HttpStatusCode.InternalServerError:
              case HttpStatusCode.ServiceUnavailable:
                throw new LogsException(mgpServiceError, "Failed to upload logs. An internal server error occurred.", exc);

              default:
                throw new LogsException(mgpServiceError, "Failed to upload logs.", exc);
            }
          });
        })
      );
    }

    private IPromise<IWebRequest> AddStreamToRequest(IWebRequest webRequest, Stream stream) {
      return webRequest.GetRequestStreamDeferred().Then(
        requestStream => {
          // Both streams are closed before the request is returned, so the body is complete before
          // GetResponseDeferred sends it.
          stream.StreamTo(requestStream);
          stream.Close();
          requestStream.Close();

          return webRequest;
        }
      );
    }

    private static string GetMd5Hash(MD5 md5, Stream stream) {
      byte[] bytes = md5.ComputeHash(stream);
      // Base64 is the form the Content-MD5 header takes.
      return Convert.ToBase64String(bytes);
    }

    private class LogsRequest {
      public string Hash { get; set; }
      public Stream Stream { get; set; }
    }

    #endregion
  }
}
