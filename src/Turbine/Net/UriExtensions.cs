using System;

namespace Turbine.Net
{
	public static class UriExtensions
	{
		/// <summary>
		/// Gives the URI with a '/' at the end of its path, so relative names resolve inside it rather than
		/// replacing its last segment.
		/// </summary>
		public static Uri EnsureTrailingSlash(this Uri uri)
		{
			Guard.Argument.IsNotNull(uri, nameof(uri));

			if (uri.IsAbsoluteUri)
			{
				if (uri.AbsolutePath.EndsWith("/", StringComparison.Ordinal))
				{
					return uri;
				}

				var builder = new UriBuilder(uri);
				builder.Path += "/";
				return builder.Uri;
			}

			return uri.OriginalString.EndsWith("/", StringComparison.Ordinal) ? uri : new Uri(uri.OriginalString + "/", UriKind.Relative);
		}
	}
}
