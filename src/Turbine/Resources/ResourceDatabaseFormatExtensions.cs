using System.IO;
using Turbine.IO;

namespace Turbine.Resources
{
	public static class ResourceDatabaseFormatExtensions
	{
		/// <summary>
		/// Reads a resource database from the stream with this format (see <see cref="ResourceDatabase.FromStream"/>).
		/// </summary>
		public static IResourceDatabase FromStream(this IObjectReader<IResourceDatabase> format, Stream stream)
		{
			return ResourceDatabase.FromStream(stream, format);
		}
	}
}
