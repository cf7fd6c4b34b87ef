/*
 * Table of epicenter subsets, adding nothing beyond its base table.
 */
using Newtonsoft.Json;

namespace GameShared
{
	[JsonObject(MemberSerialization.OptIn)]
	public class EpicenterSubsetTable : StaticDataObjectTable<EpicenterSubset>
	{
	}
}
