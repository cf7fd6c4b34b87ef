using System;

namespace Turbine
{
	public static class StringUtils
	{
		/// <summary>
		/// The plural suffix for a count: "" for one, "s" otherwise, as in "{0} file{1}".
		/// </summary>
		public static string Pluralize(this int count)
		{
			return count == 1 ? string.Empty : "s";
		}

		public static string Pluralize(this long count)
		{
			return count == 1 ? string.Empty : "s";
		}

		/// <summary>
		/// Decodes base64url text (RFC 4648 §5: '-' and '_' for '+' and '/', padding optional).
		/// </summary>
		public static byte[] FromBase64UrlString(string base64Url)
		{
			Guard.Argument.IsNotNull(base64Url, nameof(base64Url));

			var base64 = base64Url.Replace('-', '+').Replace('_', '/');
			switch (base64.Length % 4)
			{
				case 2: base64 += "=="; break;
				case 3: base64 += "="; break;
			}

			return Convert.FromBase64String(base64);
		}
	}
}
