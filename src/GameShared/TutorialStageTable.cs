/*
 * Table of TutorialStage_V1 rows, serialized to JSON with opt-in members.
 */
using Turbine.Logging;
using Newtonsoft.Json;

namespace GameShared
{
	[JsonObject(MemberSerialization.OptIn)]
	public class TutorialStageTable: StaticDataObjectTable<TutorialStage_V1>
	{
	}
}
