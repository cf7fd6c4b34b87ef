using System;
using System.IO;

namespace Turbine.Client
{
	/// <summary>
	/// Defines the methods used to extract an embedded resource pack for the client bootstrapper.
	/// </summary>
	public interface IResourcePackExtractor
	{
		#region Functions

		/// <summary>
		/// Extracts the embedded resource pack to the specified directories.
		/// </summary>
		/// <param name="embeddedResourcePack">The file name of the embedded resource pack or <c>null</c>.</param>
		/// <param name="baseDirectory">The base directory where the installation files are located.</param>
		/// <param name="cacheDirectory">The directory where the files will be extracted to. If this value is
		/// <c>null</c>, it is assumed to be the same location as the assemblies are located in.</param>
		/// <param name="resourceDatabaseFileName">The file name of the resource database to overwrite with the embedded
		/// version.</param>
		/// <exception cref="ArgumentException"><c>baseDirectory</c> is empty, contains only whitespace, or contains one
		/// or more invalid characters as defined by <see cref="Path.GetInvalidPathChars()"/>, the specified directory
		/// cannot be found, the specified directory is empty, the embedded resource pack resource and the resources
		/// extracted from it cannot be found, or the resource database file name specified is empty.</exception>
		/// <exception cref="ArgumentNullException"><c>baseDirectory</c> is <c>null</c>.</exception>
		void ExtractResourcePack(
			string embeddedResourcePack, string baseDirectory, string cacheDirectory, string resourceDatabaseFileName);

		#endregion
	}
}
