/*
 * Lets callers pass a string address. The string must be non-empty and parse as an absolute URI,
 * because new Uri throws UriFormatException otherwise.
 */
using System;

namespace Turbine.Net {
    public static class IWebRequestFactoryExtensions {
        public static IWebRequest Create(this IWebRequestFactory webRequestFactory, string address) {
            Guard.Argument.IsNotNull(webRequestFactory, nameof(webRequestFactory));
            Guard.Argument.IsNotNullOrEmpty(address, nameof(address));
            var uri = new Uri(address);
            return webRequestFactory.Create(uri);
        }
    }
}
