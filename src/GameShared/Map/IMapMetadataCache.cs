using System;
using GameShared.Player;

namespace GameShared.Map {
    /// <summary>
    /// ReplaceCachedData replaces the whole lookup. The Try methods return false when no metadata
    /// is found.
    /// </summary>
    public interface IMapMetadataCache
    {
        /// <summary>
        /// creates a table for lookups
        /// </summary>
        void ReplaceCachedData(MetadataSet mapMetadata);

        /// <summary>
        /// attemps to retrieve a PlayerMetadata based off the metadata id on the given mapobject
        /// </summary>
        bool TryGetOwnerMetadata(IOwnedMapNode mapObject, out PlayerMetadata mapMetaData);

        /// <summary>
        /// attempts to retrieve a PlayerMetadata based off the given playerid
        /// </summary>
        bool TryGetOwnerMetadata(Guid playerID, out PlayerMetadata mapMetaData);
    }
}
