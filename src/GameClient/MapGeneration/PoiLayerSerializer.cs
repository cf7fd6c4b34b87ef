/*
 * Serializes the POI R*-tree whole and copies the bytes into the stream that the output locator
 * returns for PoiMapLayer.Filename.
 */
using System;
using GameShared;
using GameShared.Map;
using GameShared.Serialization;
using Turbine.Threading.Deferrable;

namespace GameClient.MapGeneration
{
	public class PoiLayerSerializer : IStaticDataWriter<RStarTree<IMapObject>>
	{
		private IFileOutputLocator m_outputLocator;
		private ISerializer<object> m_serializer;

		public PoiLayerSerializer(IFileOutputLocator outputLocator, ISerializer<object> serializer)
		{
			m_outputLocator = outputLocator;
			m_serializer = serializer;
		}

		#region IStaticDataWriter<RStarTree<IMapObject>> Implementation

		public IPromise WriteStaticData(RStarTree<IMapObject> poiData)
		{
			return Deferred.Start(() =>
			{
				// Both streams are disposed when the copy ends, including when it throws.
				using (var stream = m_outputLocator.GetOutputStream(PoiMapLayer.Filename))
				using (var serialized = m_serializer.Serialize(poiData))
				{
					var copyBuffer = new byte[SerializationExtensions.DEFAULT_OUTPUT_BUFFER_SIZE];
					serialized.CopyTo(stream, copyBuffer);
				}
			});
		}

		#endregion // IStaticDataWriter<RStarTree<IMapObject>> Implementation
	}
}
