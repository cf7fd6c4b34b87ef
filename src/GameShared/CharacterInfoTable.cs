/*
 * Table of CharacterInfo rows, serialized to JSON with opt-in members.
 */
using Turbine.Logging;
using Newtonsoft.Json;

namespace GameShared
{
	[JsonObject(MemberSerialization.OptIn)]
	public class CharacterInfoTable: StaticDataObjectTable<CharacterInfo>
	{
	}
}
