/*
 * Helpers on IWebRequest. WithCache hands the request to a WebCache, which wraps it. The stream
 * helpers get the response and then its body stream: the deferred form chains the response promise
 * into the response's own deferred stream.
 */
using System.IO;
using Turbine.Threading.Deferrable;

namespace Turbine.Net {
    public static class IWebRequestExtensions {

        public static IWebRequest WithCache(this IWebRequest webRequest, WebCache cache) {
            Guard.Argument.IsNotNull(webRequest, nameof(webRequest));
            Guard.Argument.IsNotNull(cache, nameof(cache));

            return cache.CreateCachingWebRequest(webRequest);
        }

        public static Stream GetResponseStream(this IWebRequest webRequest) {
            Guard.Argument.IsNotNull(webRequest, nameof(webRequest));

            return webRequest.GetResponse().GetResponseStream();
        }

        public static IPromise<Stream> GetResponseStreamDeferred(this IWebRequest webRequest) {
            Guard.Argument.IsNotNull(webRequest, nameof(webRequest));

            return webRequest.GetResponseDeferred()
                .ThenWaitFor(
                    response => response.GetResponseStreamDeferred()
                );
        }
    }
}
