using Turbine.IO;

namespace Turbine.Resources
{
	/// <summary>
	/// Interface for resource metadata that has a source path (usually game asset source).
	/// </summary>
	public interface IResourceMetadataWithSourcePath : IResourceMetadata
	{
		/// <summary>
		/// Gets the game resource source path.
		/// </summary>
		string SourcePath { get; }

		/// <summary>
		/// Gets the path segments.
		/// </summary>
		SegmentedPath SourcePathSegments { get; }
	}
}
