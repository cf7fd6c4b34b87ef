/*
 * Maps resource metadata to a path of the form id.version and parses such a path back into
 * metadata.
 */
using System.Text.RegularExpressions;

namespace Turbine.Resources.ResourcePathFormatters
{
	public class FileVersionResourcePathFormatter
		: IResourcePathFormatter
	{
		public static readonly IResourcePathFormatter Default = new FileVersionResourcePathFormatter();
		/// <summary>
		/// The greedy first group takes everything before the last dot, so "a.b.7" gives id "a.b"
		/// and version text "7". A path with no dot does not match.
		/// </summary>
		static readonly Regex pathParser = new Regex(@"^(.*)\.(.*)$");

		#region IResourcePathFormatter
		public string GetResourcePath(IResourceMetadata resourceMetadata)
		{
			return string.Format("{0}.{1}", resourceMetadata.ResourceId, resourceMetadata.Version);
		}

		public bool TryParseResourcePath(string path, out IResourceMetadata resourceMetadata)
		{
			var match = pathParser.Match(path);
			if (!match.Success)
			{
				resourceMetadata = null;
				return false;
			}

			var resourceId = (ResourceId)match.Groups[1].Value;
			uint version = 0;
			// The version must parse as a uint. "a.v2" matches the regex but fails here, returning
			// false with null metadata.
			if (!uint.TryParse(match.Groups[2].Value, out version))
			{
				resourceMetadata = null;
				return false;
			}

			resourceMetadata = new ResourceMetadata(resourceId, version);
			return true;
		}
		#endregion
	}
}
