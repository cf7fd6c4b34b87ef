namespace Turbine.Resources
{
	/// <summary>
	/// A class that can get the resource path from a resource metadata and the reverse.
	/// </summary>
	public interface IResourcePathFormatter
	{
		/// <summary>
		/// Gets the unique resource path from metadata.
		/// </summary>
		/// <param name="resourceMetadata">The storage resource metadata.</param>
		/// <returns>The unique resource path.</returns>
		string GetResourcePath(IResourceMetadata resourceMetadata);

		/// <summary>
		/// Attempts to parse the specified resource path.
		/// </summary>
		/// <param name="path">The path to parse.</param>
		/// <param name="resourceMetadata">
		/// The resulting resource metadata if parsing was successful, <c>null</c> if parsing failed.
		/// </param>
		/// <returns><c>true</c> if parsing succeeded, <c>false</c> if parsing failed.</returns>
		bool TryParseResourcePath(string path, out IResourceMetadata resourceMetadata);
	}
}
