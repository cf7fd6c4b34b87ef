/*
 * Owner metadata cache type, separate from the map-object one, used to resolve march allegiances.
 */
namespace GameShared.Map
{
    public class MarchMetadataCache : BaseMapMetadataCache
	{
	}
}
