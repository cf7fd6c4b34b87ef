/*
 * Gives a DataID an atlas ID of a chosen type and looks up the pair in either direction.
 */
using Newtonsoft.Json;

namespace GameShared.Map
{
    public interface IDataIDAtlas<AtlasIDType>
    {
        AtlasIDType RegisterDataID( DataID dataID );

        bool TryGetAtlasIDByDID( DataID dataID, out AtlasIDType atlasID );

        bool TryGetDIDByAtlasID( AtlasIDType atlasID, out DataID dataID );
    }
}
