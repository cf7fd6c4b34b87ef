/*
 * Table of epicenter positions keyed by ID; EpicenterSubset.Verify checks its epicenters against
 * it.
 */
using Newtonsoft.Json;

namespace GameShared
{
	[JsonObject(MemberSerialization.OptIn)]
	public class DynamicNodeEpicenterMetadataTable : StaticDataObjectTable<DynamicNodeEpicenterMetadata>
	{
	}
}
