using System;
using System.IO;
using Turbine.Threading.Tasks;
using Turbine.Threading.Deferrable;

namespace GameShared.Map
{
    /// <summary>
    /// A class that loads chunks of the given type from a map.
    /// </summary>
    /// <typeparam name="T"></typeparam>
	public class MapChunkLoader<T>
	{
        /// <summary>
        /// The entity that requests the loaded chunks.
        /// </summary>
		private IChunkable<T> m_chunkRequester;

        /// <summary>
        /// The chunk retriever used to get input streams of chunks.
        /// </summary>
		private IChunkInputLocator m_chunkLocator;

        /// <summary>
        /// Deserializes a stream to the correct chunk type.
        /// </summary>
		private IDeserializer<T> m_chunkDeserializer;

        /// <summary>
        /// TaskScheduler to deserialize on.
        /// </summary>
		private ITaskScheduler m_scheduler;

        /// <summary>
        /// Initializes a new instance of the <see cref="MapChunkLoader{T}"/> class.
        /// </summary>
        /// <param name="chunkRequester">The chunk requester.</param>
        /// <param name="locator">The chunk retriever.</param>
        /// <param name="deserializer">The chunk deserializer.</param>
        /// <param name="scheduler">The scheduler.</param>
		public MapChunkLoader(IChunkable<T> chunkRequester, IChunkInputLocator locator, IDeserializer<T> deserializer, ITaskScheduler scheduler)
		{
            m_chunkRequester = chunkRequester;
            m_chunkLocator = locator;
			m_chunkDeserializer = deserializer;
			m_scheduler = scheduler;
		}

        /// <summary>
        /// Loads chunks deferred from the chunk that the specfied coord
        /// is in.
        /// </summary>
        /// <param name="coord">The coordinate in the chunk to load from.</param>
        /// <returns>
        /// A promise that loads the chunk from a serialized file.
        /// </returns>
		public IPromise<T> LoadChunk(MapCoord coord)
		{
			MapCoord chunkSize = m_chunkRequester.GetChunkSize();
			// Floor rather than truncation, so negative coordinates land in negative chunks. With
			// chunk size 64, x = 130 gives 2 and x = -1 gives -1. This must match
			// MapCoordToChunkNameTranslator.
			int chunkX = (int) Math.Floor(coord.x / chunkSize.x);
			int chunkY = (int) Math.Floor(coord.y / chunkSize.y);
			Stream inputStream = null;

			return m_chunkLocator.GetInputStream(m_scheduler, chunkX, chunkY).ThenWaitFor(m_scheduler, stream =>
            {
                // Captured so the stream can be disposed after deserialization, whether that
                // succeeds or fails.
                inputStream = stream;
                return m_chunkDeserializer.DeserializeDeferred(inputStream);
            })
            .Always((_, exc) =>
            {
                if(inputStream != null)
                {
                    inputStream.Dispose();
                    // Cleared so the stream is disposed at most once.
                    inputStream = null;
                }
			});
		}
	}
}
