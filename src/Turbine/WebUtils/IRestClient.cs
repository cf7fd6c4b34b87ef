/*
 * Declares the REST client contract and layers verb-specific helpers on top of it. Each helper
 * turns an optional auth token into a request finalizer, asks the client to build parameters from
 * a service name and path, and executes them. The generic helpers strip the response wrapper so
 * callers receive only the deserialized body. Every send goes through ExecuteDeferred, where
 * RestClient applies retries and maps failures to HttpProblemException.
 */
using System;
using System.Net;
using Turbine.Net;
using Turbine.Threading.Deferrable;

namespace Turbine.WebUtils
{
   /// <summary>
   /// MakeEndpoint and MakeRequestParameters return their results directly. The two ExecuteDeferred
   /// overloads return promises, and the generic one also carries a deserialized body.
   /// </summary>
   public interface IRestClient
   {
      /// <summary>
      /// query may be null, in which case RestClient produces a URI with an empty query string.
      /// </summary>
      Uri MakeEndpoint(string serviceName, string endpointPath, QueryParameterCollection query = null);

      /// <summary>
      /// In RestClient, requestFinalizer runs after the method and content type are set. A null
      /// requestData means no body is sent, and a null retryPolicyOverride selects the client's
      /// default policy.
      /// </summary>
      IRestRequestParameters MakeRequestParameters(string method, string serviceName, string endpointPath,
         QueryParameterCollection query, Action<IWebRequest> requestFinalizer, object requestData, IRetryPolicy retryPolicyOverride);

      /// <summary>
      /// Resolves with the status only; RestClient does not read the response body on this path.
      /// </summary>
      IPromise<IRestResponse> ExecuteDeferred(IRestRequestParameters requestParameters);
      
      /// <summary>
      /// Resolves with the body deserialized as _ResponseType, or default(_ResponseType) when
      /// ContentLength is zero.
      /// </summary>
      IPromise<IRestResponse<_ResponseType>> ExecuteDeferred<_ResponseType>(IRestRequestParameters requestParameters);
   }
   
   /// <summary>
   /// The helpers differ only in the HTTP method string, whether requestData is forwarded, and
   /// whether the result is unwrapped. GET puts query right after endpointPath, while the other
   /// verbs put requestData there, so positional arguments do not line up across verbs.
   /// </summary>
   public static class IRestClientExtensions
   {
      /// <summary>
      /// Maps the response to its Data and discards the status code. An empty body therefore yields
      /// default(_ResponseType) rather than an error.
      /// </summary>
      public static IPromise<_ResponseType> GetInternalResult<_ResponseType>(this IPromise<IRestResponse<_ResponseType>> promise)
      {
         return promise.Then(restResponse => restResponse.Data);
      }
      
      /// <summary>
      /// Returns null for a null or empty token, so no finalizer runs. Otherwise the token string
      /// is assigned unchanged as the Authorization header value, so any scheme prefix must already
      /// be part of authToken.
      /// </summary>
      static Action<IWebRequest> MakeAuthTokenHeaderAction( string authToken)
      {
         if (String.IsNullOrEmpty(authToken))
         {
            return null;
         }
         
         return (webRequest)=> webRequest.Headers[HttpRequestHeader.Authorization] = authToken;
      }

      /// <summary>
      /// Passes null requestData, so SendWebRequest goes straight to the response without opening a
      /// request stream.
      /// </summary>
      public static IPromise<IRestResponse> GetDeferred(
         this IRestClient restClient,
         string serviceName,
         string endpointPath,
         QueryParameterCollection query = null,
         string authToken = null,
         IRetryPolicy retryPolicyOverride = null)
      {
         var requestFinalizer = MakeAuthTokenHeaderAction(authToken);
         
         var requestParameters = restClient.MakeRequestParameters(
            "GET",
            serviceName,
            endpointPath,
            query,
            requestFinalizer,
            null,
            retryPolicyOverride);

         return restClient.ExecuteDeferred(requestParameters);
      }

      /// <summary>
      /// Typed GET. Failures arrive as a rejected promise carrying HttpProblemException once any
      /// retries are used up; success yields only the body.
      /// </summary>
      public static IPromise<_ResponseType> GetDeferred<_ResponseType>(
         this IRestClient restClient,
         string serviceName,
         string endpointPath,
         QueryParameterCollection query = null,
         string authToken = null,
         IRetryPolicy retryPolicyOverride = null)
      {
         var requestFinalizer = MakeAuthTokenHeaderAction(authToken);
         
         var requestParameters = restClient.MakeRequestParameters(
            "GET",
            serviceName,
            endpointPath,
            query,
            requestFinalizer,
            null,
            retryPolicyOverride);

         return restClient.ExecuteDeferred<_ResponseType>(requestParameters).GetInternalResult();
      }

      /// <summary>
      /// DELETE; requestData is sent as a JSON body only when non-null. Resolves to the status only.
      /// </summary>
      public static IPromise<IRestResponse> DeleteDeferred(
         this IRestClient restClient,
         string serviceName,
         string endpointPath,
         object requestData = null,
         QueryParameterCollection query = null,
         string authToken = null,
         IRetryPolicy retryPolicyOverride = null)
      {
         // requestData is forwarded, so a non-null value is written as JSON by SendWebRequest
         // before the response is awaited.
         var requestFinalizer = MakeAuthTokenHeaderAction(authToken);
         
         var requestParameters = restClient.MakeRequestParameters(
            "DELETE",
            serviceName,
            endpointPath,
            query,
            requestFinalizer,
            requestData,
            retryPolicyOverride);

         return restClient.ExecuteDeferred(requestParameters);
      }

      /// <summary>
      /// Typed DELETE. The resolved value is default(_ResponseType) when the server answers with
      /// ContentLength 0.
      /// </summary>
      public static IPromise<_ResponseType> DeleteDeferred<_ResponseType>(
         this IRestClient restClient,
         string serviceName,
         string endpointPath,
         object requestData = null,
         QueryParameterCollection query = null,
         string authToken = null,
         IRetryPolicy retryPolicyOverride = null)
      {
         var requestFinalizer = MakeAuthTokenHeaderAction(authToken);

         var requestParameters = restClient.MakeRequestParameters(
            "DELETE",
            serviceName,
            endpointPath,
            query,
            requestFinalizer,
            requestData,
            retryPolicyOverride);

         return restClient.ExecuteDeferred<_ResponseType>(requestParameters).GetInternalResult();
      }

      /// <summary>
      /// The POST body is serialized with the client's JsonSerializer under Content-Type
      /// application/json. A null requestData sends the request with no body.
      /// </summary>
      public static IPromise<IRestResponse> PostDeferred(
         this IRestClient restClient,
         string serviceName,
         string endpointPath,
         object requestData = null,
         QueryParameterCollection query = null,
         string authToken = null,
         IRetryPolicy retryPolicyOverride = null)
      {
         var requestFinalizer = MakeAuthTokenHeaderAction(authToken);
         
         var requestParameters = restClient.MakeRequestParameters(
            "POST",
            serviceName,
            endpointPath,
            query,
            requestFinalizer,
            requestData,
            retryPolicyOverride);

         return restClient.ExecuteDeferred(requestParameters);
      }

      /// <summary>
      /// Typed POST. A 5xx response is retried under the policy, which resends the same
      /// requestData, so the same body may be posted more than once.
      /// </summary>
      public static IPromise<_ResponseType> PostDeferred<_ResponseType>(
         this IRestClient restClient,
         string serviceName,
         string endpointPath,
         object requestData = null,
         QueryParameterCollection query = null,
         string authToken = null,
         IRetryPolicy retryPolicyOverride = null)
      {
         var requestFinalizer = MakeAuthTokenHeaderAction(authToken);

         var requestParameters = restClient.MakeRequestParameters(
            "POST",
            serviceName,
            endpointPath,
            query,
            requestFinalizer,
            requestData,
            retryPolicyOverride);

         return restClient.ExecuteDeferred<_ResponseType>(requestParameters).GetInternalResult();
      }

      /// <summary>
      /// PUT follows the POST path: JSON content type, with a body written only when requestData is
      /// non-null.
      /// </summary>
      public static IPromise<IRestResponse> PutDeferred(
         this IRestClient restClient,
         string serviceName,
         string endpointPath,
         object requestData = null,
         QueryParameterCollection query = null,
         string authToken = null,
         IRetryPolicy retryPolicyOverride = null)
      {
         var requestFinalizer = MakeAuthTokenHeaderAction(authToken);
         
         var requestParameters = restClient.MakeRequestParameters(
            "PUT",
            serviceName,
            endpointPath,
            query,
            requestFinalizer,
            requestData,
            retryPolicyOverride);

         return restClient.ExecuteDeferred(requestParameters);
      }

      /// <summary>
      /// Typed PUT. A 4xx response is not retried; it rejects with an HttpProblemException built
      /// from the response body.
      /// </summary>
      public static IPromise<_ResponseType> PutDeferred<_ResponseType>(
         this IRestClient restClient,
         string serviceName,
         string endpointPath,
         object requestData = null,
         QueryParameterCollection query = null,
         string authToken = null,
         IRetryPolicy retryPolicyOverride = null)
      {
         var requestFinalizer = MakeAuthTokenHeaderAction(authToken);

         var requestParameters = restClient.MakeRequestParameters(
            "PUT",
            serviceName,
            endpointPath,
            query,
            requestFinalizer,
            requestData,
            retryPolicyOverride);

         return restClient.ExecuteDeferred<_ResponseType>(requestParameters).GetInternalResult();
      }

      /// <summary>
      /// PATCH is one of the three methods CreateWebRequest marks as JSON. Any method string other
      /// than those three, GET and DELETE throws there.
      /// </summary>
      public static IPromise<IRestResponse> PatchDeferred(
         this IRestClient restClient,
         string serviceName,
         string endpointPath,
         object requestData = null,
         QueryParameterCollection query = null,
         string authToken = null,
         IRetryPolicy retryPolicyOverride = null)
      {
         var requestFinalizer = MakeAuthTokenHeaderAction(authToken);
         
         var requestParameters = restClient.MakeRequestParameters(
            "PATCH",
            serviceName,
            endpointPath,
            query,
            requestFinalizer,
            requestData,
            retryPolicyOverride);

         return restClient.ExecuteDeferred(requestParameters);
      }

      /// <summary>
      /// Typed PATCH. As with the other typed helpers, a rejection carries an HttpProblemException
      /// whose HttpProblem holds either the parsed error body or a fallback.
      /// </summary>
      public static IPromise<_ResponseType> PatchDeferred<_ResponseType>(
         this IRestClient restClient,
         string serviceName,
         string endpointPath,
         object requestData = null,
         QueryParameterCollection query = null,
         string authToken = null,
         IRetryPolicy retryPolicyOverride = null)
      {
         var requestFinalizer = MakeAuthTokenHeaderAction(authToken);

         var requestParameters = restClient.MakeRequestParameters(
            "PATCH",
            serviceName,
            endpointPath,
            query,
            requestFinalizer,
            requestData,
            retryPolicyOverride);

         return restClient.ExecuteDeferred<_ResponseType>(requestParameters).GetInternalResult();
      }
   }
}
