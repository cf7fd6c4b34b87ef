using System.IO;
using Turbine.IO;
using Turbine.Resources;

namespace Turbine.Assets
{
	/// <summary>
	/// Defines the methods for reading and writing asset bundle entries in a binary format.
	/// </summary>
	public interface IAssetBundleEntryBinaryProvider
	{
		#region Functions

		/// <summary>
		/// Writes the entries of all assets in an asset bundle.
		/// </summary>
		/// <param name="context">The <see cref="ISerializationContext"/> used to write the property types.</param>
		/// <param name="writer">The <see cref="BinaryWriter"/> used to write the entries.</param>
		/// <param name="assetBundle">The <see cref="IAssetBundleMetadata"/> from which to write the entries.</param>
		/// <exception cref="ArgumentNullException"><c>context</c>, <c>writer</c>, or <c>assetBundle</c> is
		/// <c>null</c>.</exception>
		void WriteEntries(ISerializationContext context, BinaryWriter writer, IAssetBundleMetadata assetBundle);

		/// <summary>
		/// Reads the entries of all assets in an asset bundle.
		/// </summary>
		/// <param name="context">The <see cref="ISerializationContext"/> used to read the property types.</param>
		/// <param name="reader">The <see cref="BinaryReader"/> from which to read the entries.</param>
		/// <param name="assetBundle">The <see cref="IAssetBundleMetadata"/> to which to read the entries.</param>
		/// <exception cref="ArgumentNullException"><c>reader</c> or <c>assetBundle</c> is <c>null</c>.</exception>
		/// <exception cref="InvalidDataException">Unexpected asset count.</exception>
		void ReadEntries(ISerializationContext context, BinaryReader reader, IAssetBundleMetadata assetBundle);

		#endregion
	}
}
