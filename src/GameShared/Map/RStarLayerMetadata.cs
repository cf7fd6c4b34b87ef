/*
 * Metadata for a layer stored as R*-tree files. On top of the byte-atlas base it adds the root
 * file name, two subtree count settings and a maximum serialized tree height. Its properties have
 * private setters, so only this constructor or JSON deserialization sets them.
 */
namespace GameShared.Map
{
  using Newtonsoft.Json;

  [JsonObject(MemberSerialization.OptIn)]
  public class RStarLayerMetadata : ByteAtlasMapLayerMetadata
  {
    [JsonProperty]
    public int MaxSubTreesToLoad { get; private set; }

    [JsonProperty]
    public int SubTreesToUnloadAtATime { get; private set; }

    [JsonProperty]
    public string RootFilename { get; private set; }

    [JsonProperty]
    public int MaxSerializedTreeHeight { get; private set; }

    public RStarLayerMetadata(
        MapLayerType layerType,
        MapCoord maxCoords,
        string filePath,
        string filenamePrefix,
        string filenameExtension,
        string rootFilename,
        int maxSubTreesToLoad,
        int subTreesToUnloadAtATime,
        int maxSerializedTreeHeight
    ) : base(layerType, maxCoords, new MapCoord(0f, 0f), filePath, filenamePrefix, filenameExtension)
    {
      this.MaxSubTreesToLoad = maxSubTreesToLoad;
      this.SubTreesToUnloadAtATime = subTreesToUnloadAtATime;
      this.RootFilename = rootFilename;
      this.MaxSerializedTreeHeight = maxSerializedTreeHeight;
    }
  }
}
