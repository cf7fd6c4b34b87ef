/*
 * Owner metadata cache type that OwnedMapNode resolves to look up allegiances.
 */
namespace GameShared.Map
{
    public class MapObjectMetadataCache : BaseMapMetadataCache
	{
	}
}
