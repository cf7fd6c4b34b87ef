/*
 * Saves one layer's metadata as a file in the static data tree. The metadata is wrapped in a
 * one-entry table keyed by its layer type, and that table supplies the folder name. The serialized
 * table is written to Assets/SharedData/, then the folder, then the layer type followed by
 * "_metadata.json".
 */
using System;
using System.IO;
using GameShared;
using GameShared.Map;
using GameShared.Serialization;
using Turbine.Threading.Deferrable;

namespace GameClient.MapGeneration
{
	public class MapLayerMetadataSerializer : IStaticDataWriter<MapLayerMetadata>
	{
		private static readonly string FileSuffix = "_metadata.json";
		/// <summary>
		/// The path is relative, so .NET resolves it against the process's working directory.
		/// </summary>
		private static readonly string DeprecatedStaticDataDirectory = "Assets/SharedData/";

		private ISerializer<object> m_singleObjectSerializer;

		public MapLayerMetadataSerializer(ISerializer<object> serializer)
		{
			m_singleObjectSerializer = serializer;
		}

		#region IStaticDataWriter<MapLayerMetadata> Implementation

		public IPromise WriteStaticData(MapLayerMetadata obj)
		{
			return Deferred.Start(() =>
			{
				var metadataTable = new MapLayerMetadataTable(new System.Collections.Generic.Dictionary<MapLayerType, MapLayerMetadata>
				{
					{obj.LayerType, obj}
				});
				var folderName = metadataTable.GetFolderName();
				var directoryPath = Path.Combine(DeprecatedStaticDataDirectory, folderName);
				var filePath = Path.Combine(directoryPath, obj.LayerType.ToString() + FileSuffix);

				// FileMode.Create replaces an existing file. If the folder does not exist,
				// File.Open throws and the promise is not successful.
				using (var stream = File.Open(filePath, FileMode.Create))
				using (var serialized = m_singleObjectSerializer.Serialize(metadataTable))
				{
					var copyBuffer = new byte[SerializationExtensions.DEFAULT_OUTPUT_BUFFER_SIZE];
					serialized.CopyTo(stream, copyBuffer);
				}
			});
		}

		#endregion IStaticDataWriter<MapLayerMetadata> Implementation
	}
}
