using GameShared.Map;

namespace ToolsShared.MapGeneration
{
	/// <summary>
	/// Used to post process on the terrain information, before layers are generated.
	/// </summary>
    public interface ITerrainPostProcessor<T>
	{
        /// <summary>
        /// Called once before getting the results of the post processor.  Should do nothing if it
        /// is not applicable on the specified coordinates
        /// </summary>
        /// <param name="terrain">Terrain.</param>
        /// <param name="minCoord">Minimum coordinate.</param>
        /// <param name="maxCoord">Max coordinate.</param>
		void Process(ITerrain terrain, MapCoord minCoord, MapCoord maxCoord);

        /// <summary>
        /// Gets the result of the postprocessor.  Must have process called on the range of
        /// values (or one that includes this value before getting the result.
        /// </summary>
        /// <returns>The result.</returns>
        /// <param name="coord">Coord.</param>
        T GetResult(MapCoord coord);
	}
}
