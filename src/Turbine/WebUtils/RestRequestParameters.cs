/*
 * Immutable bundle of method, resolved endpoint, header finalizer, body and optional retry policy.
 * RestClient reads it again on every attempt, so retries resend exactly these values.
 */
using System;
using Turbine.Net;

namespace Turbine.WebUtils
{
   public class RestRequestParameters : IRestRequestParameters
   {
      public string Method { get; }
      
      public Uri Endpoint { get; }
      
      public Action<IWebRequest> Finalizer { get; }

      public object Data { get; }

      public IRetryPolicy RetryPolicyOverride { get; }

      public RestRequestParameters(string method, Uri endpointUri, Action<IWebRequest> requestFinalizer, object requestData, IRetryPolicy retryPolicyOverride)
      {
         Method = method;
         Endpoint = endpointUri;
         Finalizer = requestFinalizer;
         Data = requestData;
         RetryPolicyOverride = retryPolicyOverride;
      }
   }
}
