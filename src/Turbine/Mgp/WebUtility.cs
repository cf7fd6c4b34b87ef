namespace Turbine.Mgp
{
    using System;
    using Turbine.Net;

    /// <summary>
    /// URL encoding for the endpoints built by <see cref="MgpService"/>.
    /// </summary>
    internal static class WebUtility
    {
        /// <summary>
        /// Percent-encodes every character but the unreserved ones (letters, digits, "-", "_", ".", "~");
        /// with <see cref="UrlEncodeOptions.AllowPathCharacters"/> the "/" separators are kept as well.
        /// </summary>
        public static string UrlEncode(string value, UrlEncodeOptions options)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }

            if ((options & UrlEncodeOptions.AllowPathCharacters) != 0)
            {
                string[] segments = value.Split('/');
                for (int i = 0; i < segments.Length; i++)
                {
                    segments[i] = Uri.EscapeDataString(segments[i]);
                }

                return string.Join("/", segments);
            }

            return Uri.EscapeDataString(value);
        }
    }
}
