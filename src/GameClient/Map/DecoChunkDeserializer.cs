/*
 * Wraps a general object deserializer and casts its result to DecoChunk; input that decodes to
 * another type throws InvalidCastException.
 */
using System.IO;
using GameShared;
using GameShared.Map;

namespace GameClient.Map
{
	class DecoChunkDeserializer : DeferredDeserializer<DecoChunk>
	{
		IDeserializer<object> m_deserializer;

		public DecoChunkDeserializer(IDeserializer<object> innerDeserializer)
		{
			m_deserializer = innerDeserializer;
		}

		public override DecoChunk Deserialize(Stream input)
		{
			return (DecoChunk)m_deserializer.Deserialize(input);
		}
	}
}
