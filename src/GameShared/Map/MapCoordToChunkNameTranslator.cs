using System;

namespace GameShared.Map
{
	/// <summary>
	/// Translates a <see cref="MapCoord"/> into a chunk file name for a map.
	/// </summary>
	public class MapCoordToChunkNameTranslator : IStringIDTranslator<MapCoord>
	{
        /// <summary>
        /// The size of a chunk.
        /// </summary>
		private MapCoord chunkSize;

        /// <summary>
        /// The file prefix of a chunk.
        /// </summary>
		private string chunkPrefix;

        /// <summary>
        /// Initializes a new instance of the <see cref="MapCoordToChunkNameTranslator"/> class.
        /// </summary>
        /// <param name="chunkSize">The size of a map chunk.</param>
        /// <param name="chunkPrefix">The string prefix.</param>
		public MapCoordToChunkNameTranslator(MapCoord chunkSize, string chunkPrefix)
		{
			this.chunkSize = chunkSize;
			this.chunkPrefix = chunkPrefix;
		}

        /// <summary>
        /// Translates the specified <see cref="MapCoord"/> to a chunk file name.
        /// </summary>
        /// <param name="coord">The map coord to translate.</param>
        /// <returns>
        /// The translated file name.
        /// </returns>
		public string Translate(MapCoord coord)
		{
			// Floor division, the same as MapChunkLoader.LoadChunk. Chunk size (64, 64) and coord
			// (130, -1) give chunk 2, -1 and the name "<prefix>2--1", with a double dash for
			// negative Y.
			int chunkX = (int) Math.Floor(coord.x / chunkSize.x);
			int chunkY = (int) Math.Floor(coord.y / chunkSize.y);

			return string.Format("{0}{1}-{2}", chunkPrefix, chunkX, chunkY);
		}
	}
}
