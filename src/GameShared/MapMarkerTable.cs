/*
 * Stores MapMarker rows and enforces that exactly one of them is marked Default. It returns that
 * default on request, and imports sound associations alongside the markers.
 */
using Newtonsoft.Json;

namespace GameShared
{
    [JsonObject(MemberSerialization.OptIn)]
    [WorksheetExtraImporters(new[] { typeof(SoundAssociationTable) })]
    public class MapMarkerTable : StaticDataObjectTable<MapMarker>, IAssetBundleManifestGenerator
    {
        public override void Verify(ErrorCollector ec)
        {
            // Zero defaults give one error, and each default after the first gives its own. For
            // example, three defaults report two errors.
            bool defaultFound = false;
            foreach(var kvp in Objects)
            {
                if( kvp.Value.Default )
                {
                    if( !defaultFound )
                    {
                        defaultFound = true;
                    }
                    else
                    {
                        ec.Add("Multiple defaults found, this is not allowed");
                    }
                }
            }
            
            if( !defaultFound )
            {
                ec.Add("No player default found, this is not allowed");
            }
            
            base.Verify(ec);
        }

        public MapMarker GetDefaultMapMarker()
        {
            // Returns the first Default marker met in dictionary order, or null when none is
            // flagged. When Verify reports no errors there is exactly one.
            foreach(var kvp in Objects)
            {
                if( kvp.Value.Default )
                {
                    return kvp.Value;
                }
            }
            
            return null;
        }
    }
}
