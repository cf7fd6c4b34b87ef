/*
 * Sets up the default retry policy and implements IRestClient over an injected web request
 * factory, JSON serializer and service locator. A call resolves a service name and path to a URI,
 * builds a request whose method determines the content type, writes any body as JSON, and awaits
 * the response. A 5xx failure waits for the policy's delay and reruns the whole attempt with the
 * same parameters. Any other HTTP failure, or exhausted retries, is turned into an
 * HttpProblemException parsed from the response body and delivered as a rejection.
 */
using System;
using System.IO;
using System.Net;
using Newtonsoft.Json;
using Turbine.Json;
using Turbine.Logging;
using Turbine.Mgp;
using Turbine.Net;
using Turbine.Threading.Deferrable;

namespace Turbine.WebUtils
{
   public class RestClientOptions
   {
      /// <summary>
      /// These defaults give up to five retries, with caps of 0.5, 1, 2, 4 and 8 seconds (0.25 ×
      /// 2^n), all below the 15-second MaxDelay. Each delay is then jittered down to a random
      /// fraction of its cap.
      /// </summary>
      public IRetryPolicy DefaultRetryPolicy { get; set; } = new ExponentialBackoffRetryPolicy
      {
         MaxRetries = 5,
         BaseRetryTime = 250 / 1000.0,
         MaxDelay = 15
      };
   }

   /// <summary>
   /// Holds no per-request state: each request's progress travels through method arguments and
   /// promise closures.
   /// </summary>
   internal class RestClient
      : IRestClient
   {
      protected ILogger Log { get; }

      protected IWebRequestFactory WebRequestFactory { get; }

      protected JsonSerializer JsonSerializer { get; }

      protected IMgpServiceLocator ServiceLocator { get; }

      protected RestClientOptions Options { get; }

      /// <summary>
      /// Every dependency is required, and the guards reject a null argument before anything is
      /// stored.
      /// </summary>
      public RestClient(RestClientOptions options, ILogManager logManager, IWebRequestFactory webRequestFactory,
         JsonSerializer jsonSerializer, IMgpServiceLocator serviceLocator)
      {
         Guard.Argument.IsNotNull(options, nameof(options));
         Guard.Argument.IsNotNull(logManager, nameof(logManager));
         Guard.Argument.IsNotNull(webRequestFactory, nameof(webRequestFactory));
         Guard.Argument.IsNotNull(jsonSerializer, nameof(jsonSerializer));
         Guard.Argument.IsNotNull(serviceLocator, nameof(serviceLocator));

         Log = logManager.GetLogger<RestClient>();

         WebRequestFactory = webRequestFactory;
         JsonSerializer = jsonSerializer;
         ServiceLocator = serviceLocator;

         Options = options;

         // Checked at construction because a request without an override falls back to this
         // policy.
         Guard.State.IsNotNull(Options.DefaultRetryPolicy, "A default retry policy must be specified");
      }

      public Uri MakeEndpoint(string serviceName, string endpointPath, QueryParameterCollection query = null)
      {
         Guard.Argument.IsNotNullOrEmpty(serviceName, nameof(serviceName));
         Guard.Argument.IsNotNullOrEmpty(endpointPath, nameof(endpointPath));

         // The guard below turns a null lookup result into a state error that names the service.
         var serviceUri = ServiceLocator[serviceName];

         Guard.State.IsNotNull(serviceUri, "No endpoint registered for '{0}'", serviceName);

         // Exactly one slash joins the parts. Base /api with users gives /api/users, and /api/
         // with /users drops the leading slash of /users. /api with /users, or /api/ with users,
         // is joined as is.
         var slash = serviceUri.AbsolutePath.EndsWith("/") || endpointPath.StartsWith("/") ? "" : "/";
         if (serviceUri.AbsolutePath.EndsWith("/") && endpointPath.StartsWith("/")) endpointPath = endpointPath.Substring(1);

         var absolutePath = $"{serviceUri}{slash}{endpointPath}";

         var uriBuilder = new UriBuilder(new Uri(absolutePath));

         // The built query replaces any query the base URI had; a null collection leaves the query
         // empty.
         uriBuilder.Query = query?.GetQueryString();

         return uriBuilder.Uri;
      }

      /// <summary>
      /// Called anew on every attempt, so each retry gets a fresh request object with the same
      /// method, endpoint and finalizer.
      /// </summary>
      protected IWebRequest CreateWebRequest(IRestRequestParameters requestParameters)
      {
         Guard.Argument.IsNotNull(requestParameters, nameof(requestParameters));

         var webRequest = WebRequestFactory.Create(requestParameters.Endpoint);

         webRequest.Method = requestParameters.Method;

         switch (requestParameters.Method)
         {
            case "POST":
            case "PUT":
            case "PATCH":
               // The JSON content type is set for these verbs even when Data is null.
               webRequest.ContentType = "application/json";
               break;
            case "GET":
            case "DELETE":
               break;
            default:
               // Methods outside the five listed throw here, synchronously, before
               // ExecuteRequestDeferred returns any promise on the first attempt.
               throw new InvalidOperationException($"Unexpected HTTP Method \"{requestParameters.Method}\"");
         }

         // Runs last, so it can add headers such as Authorization and overwrite what was set
         // above.
         requestParameters.Finalizer?.Invoke(webRequest);

         return webRequest;
      }

      /// <summary>
      /// attemptNum appears only in the trace line.
      /// </summary>
      IPromise<IWebResponse> SendWebRequest(IWebRequest webRequest, object requestData, int attemptNum)
      {
         Guard.Argument.IsNotNull(webRequest, nameof(webRequest));

         Log.Trace("[SEND] {0} {1} (attempt: {2})", webRequest.Method, webRequest.RequestUri, attemptNum);

         if (null == requestData)
         {
            // With no body, the request stream is not opened.
            return webRequest.GetResponseDeferred();
         }

         // The body is serialized straight into the request stream, and the response is awaited
         // only after writing finishes.
         return webRequest.GetRequestStreamDeferred().ThenWaitFor((Stream requestStream) =>
         {
            JsonSerializer.ToStream(requestStream, requestData);

            return webRequest.GetResponseDeferred();
         });
      }

      /// <summary>
      /// Used only to render request bodies in the warning and error logs.
      /// </summary>
      protected string WriteObject(object data)
      {
         var stringWriter = new StringWriter();
         JsonSerializer.Serialize(stringWriter, data);
         return stringWriter.ToString();
      }

      /// <summary>
      /// attemptNum counts the retries already scheduled and starts at 0. initialRequestTime stays
      /// fixed across the recursion and is passed to the policy.
      /// </summary>
      IPromise<IRestResponse> ExecuteRequestDeferred(IRestRequestParameters requestParameters,
         DateTime initialRequestTime, int attemptNum)
      {
         var webRequest = CreateWebRequest(requestParameters);

         // On success only the status is wrapped and the body is not read. An
         // HttpWebResponseException is retried when it is 5xx and attemptNum < MaxRetries;
         // otherwise it is logged and converted. Under the default five retries, attemptNum runs 0
         // through 5, allowing at most six sends, and the sixth failure falls through to the error
         // path.
         return SendWebRequest(webRequest, requestParameters.Data, attemptNum)

            .Then(webResponse =>
            {
               // Log the (successful) response
               Log.Trace("[RECV] {0} {1} (StatusCode: {2})",
                  webRequest.Method, webRequest.RequestUri,
                  (webResponse as IHttpWebResponse)?.StatusCode.ToString() ?? "<unknown>");

               // Wrap the response
               return (IRestResponse) new RestResponse(webResponse);
            })

            .CatchAndWaitFor(delegate(HttpWebResponseException ex)
            {
               // If it's a transient error ...
               if (IsTransientError(ex))
               {
                  // ... attempt to get the retry policy ...
                  var retryPolicy = requestParameters.RetryPolicyOverride ?? Options.DefaultRetryPolicy;

                  // If there's no policy, or we've exhausted our attempts, we can't retry ...
                  if (null != retryPolicy && attemptNum < retryPolicy.MaxRetries)
                  {
                     // Increment our attempt count
                     var delay = retryPolicy.GetDelay(initialRequestTime, ++attemptNum);

                     // Log then retry
                     Log.Warn("[FAIL] {0} {1}{2} (StatusCode: {3}, attempt: {4}) (retrying in {5}s)",
                        requestParameters.Method, requestParameters.Endpoint,
                        null == requestParameters.Data ? "" : $" {WriteObject(requestParameters.Data)}",
                        ex.StatusCode, attemptNum, delay.TotalSeconds);

                     // Delay then recurse
                     return Deferred.Start(() => { }).
                        Delay(delay).
                        ThenWaitFor(() => ExecuteRequestDeferred(requestParameters, initialRequestTime, attemptNum));
                  }
               }

               // Otherwise panic
               Log.Error("[FAIL] {0} {1}{2} (StatusCode: {3}, attempt: {4})",
                  requestParameters.Method, requestParameters.Endpoint,
                  null == requestParameters.Data ? "" : $" {WriteObject(requestParameters.Data)}",
                  ex.StatusCode, attemptNum);

               // Parse the HttpProblem, repackage as HttpProblemException, then rethrow an exception
               return CreateHttpProblemExceptionDeferred(requestParameters.Endpoint, ex, JsonSerializer)
                  .Then(new Func<HttpProblemException, IRestResponse>(delegate(HttpProblemException problemException)
                  {
                     // Throwing inside Then rejects the returned promise with the problem
                     // exception. The explicit Func type fixes the result as IRestResponse to
                     // match the surrounding chain.
                     throw problemException;
                  }));
            });
      }

      /// <summary>
      /// Same retry and error handling as the untyped overload; it differs only in reading and
      /// deserializing the success body.
      /// </summary>
      IPromise<IRestResponse<_ResponseContentType>> ExecuteRequestDeferred<_ResponseContentType>(
         IRestRequestParameters requestParameters, DateTime initialRequestTime, int attemptNum)
      {
         var webRequest = CreateWebRequest(requestParameters);

         return SendWebRequest(webRequest, requestParameters.Data, attemptNum)
            .ThenWaitFor(delegate (IWebResponse webResponse)
            {
               // Log the (successful) response
               Log.Trace("[RECV] {0} {1} (StatusCode: {2}, bytes: {3})",
                  webRequest.Method, webRequest.RequestUri,
                  (webResponse as IHttpWebResponse)?.StatusCode.ToString() ?? "<unknown>",
                  webResponse.ContentLength);

               // Read and deserialize the response 
               if (webResponse.ContentLength != 0)
               {
                  // Any non-zero ContentLength, including a negative one, leads to reading and
                  // deserializing the stream.
                  return webResponse.GetResponseStreamDeferred().Then((Stream responseStream) =>
                  {
                     var responseBody = JsonSerializer.Deserialize<_ResponseContentType>(responseStream);
                     return (IRestResponse<_ResponseContentType>) new RestResponse<_ResponseContentType>(webResponse, responseBody);
                  });                  
               }

               // Wrap the response
               return Promise<IRestResponse<_ResponseContentType>>.FromValue(new RestResponse<_ResponseContentType>(webResponse, default(_ResponseContentType)));
            })

            .CatchAndWaitFor(delegate (HttpWebResponseException ex)
            {
               // If it's a transient error ...
               if (IsTransientError(ex))
               {
                  // ... attempt to get the retry policy ...
                  var retryPolicy = requestParameters.RetryPolicyOverride ?? Options.DefaultRetryPolicy;

                  // If there's no policy, or we've exhausted our attempts, we can't retry ...
                  if (null != retryPolicy && attemptNum < retryPolicy.MaxRetries)
                  {
                     // Increment our attempt count
                     var delay = retryPolicy.GetDelay(initialRequestTime, ++attemptNum);

                     // Log then retry
                     Log.Warn("[FAIL] {0} {1}{2} (StatusCode: {3}, attempt: {4}) (retrying in {5}s)",
                        requestParameters.Method, requestParameters.Endpoint,
                        null == requestParameters.Data ? "" : $" {WriteObject(requestParameters.Data)}",
                        ex.StatusCode, attemptNum, delay.TotalSeconds);

                     // Delay then recurse
                     return Deferred.Start(() => { }).
                        Delay(delay).
                        ThenWaitFor(() => ExecuteRequestDeferred<_ResponseContentType>(requestParameters, initialRequestTime, attemptNum));
                  }
               }

               // Otherwise panic
               Log.Error("[FAIL] {0} {1}{2} (StatusCode: {3}, attempt: {4})",
                  requestParameters.Method, requestParameters.Endpoint,
                  null == requestParameters.Data ? "" : $" {WriteObject(requestParameters.Data)}",
                  ex.StatusCode, attemptNum);

               // Parse the HttpProblem, repackage as HttpProblemException, then rethrow an exception
               return CreateHttpProblemExceptionDeferred(requestParameters.Endpoint, ex, JsonSerializer)
                  .Then(new Func<HttpProblemException, IRestResponse<_ResponseContentType>>(delegate(HttpProblemException problemException)
                  {
                     // Same rejection as the untyped path, typed to
                     // IRestResponse<_ResponseContentType>.
                     throw problemException;
                  }));
            });
      }

      /// <summary>
      /// Each branch resolves with an exception object: an empty body, a parse failure and a stream
      /// error each map to a fallback HttpProblem.
      /// </summary>
      protected IPromise<HttpProblemException> CreateHttpProblemExceptionDeferred(
         Uri requestUri,
         HttpWebResponseException responseException,
         JsonSerializer jsonSerializer)
      {
         if (responseException.WebResponse.ContentLength == 0)
         {
            // With no body to parse, the code is ERROR_REQUESTFAILED and the transport message
            // goes in Title. Detail stays null, so the exception's Message is the default
            // Exception text.
            var problem = new HttpProblem(responseException.StatusCode, "ERROR_REQUESTFAILED", responseException.Message,
               null, null, null, null);

            return Promise<HttpProblemException>.FromValue(new HttpProblemException(requestUri, problem, responseException));
         }

         return responseException.WebResponse.GetResponseStreamDeferred()
            .Then(new Func<Stream, HttpProblemException>(delegate (Stream responseStream)
            {
               var problem = HttpProblem.FromStream(responseStream, jsonSerializer, responseException);

               return new HttpProblemException(requestUri, problem, responseException);
            }))
            .Catch(new Func<Exception, HttpProblemException>(delegate(Exception exc)
            {
               // Reached when reading the stream fails. Title is null and the text goes in Detail,
               // which becomes the exception's Message.
               var problem = new HttpProblem(responseException.StatusCode, "ERROR_UNKNOWN", null,
                  "An exception occurred while attempting to deserialize an HttpProblem", null, null, null);

               return new HttpProblemException(requestUri, problem, responseException);
            }));
      }

      bool IsTransientError(HttpWebResponseException webResponseExc)
      {
         Guard.Argument.IsNotNull(webResponseExc, nameof(webResponseExc));

         // Only 5xx counts as transient; 4xx, 3xx and unknown codes fail on the first response.
         return webResponseExc.StatusCode.IsServerError();
      }

      public IRestRequestParameters MakeRequestParameters(string method, string serviceName, string endpointPath,
         QueryParameterCollection query, Action<IWebRequest> requestFinalizer, object requestData, IRetryPolicy retryPolicyOverride)
      {
         // MakeEndpoint runs here, so an unknown service or an empty path throws to the caller
         // synchronously instead of rejecting a promise.
         return new RestRequestParameters(method, MakeEndpoint(serviceName, endpointPath, query), requestFinalizer,
            requestData, retryPolicyOverride);
      }

      public IPromise<IRestResponse> ExecuteDeferred(IRestRequestParameters requestParameters)
      {
         // Starts at attempt 0, with DateTime.Now (local time) captured once per call.
         return ExecuteRequestDeferred(requestParameters, DateTime.Now, 0);
      }

      public IPromise<IRestResponse<_ResponseType>> ExecuteDeferred<_ResponseType>(IRestRequestParameters requestParameters)
      {
         return ExecuteRequestDeferred<_ResponseType>(requestParameters, DateTime.Now, 0);
      }
   }
}
