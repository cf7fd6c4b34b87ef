/*
 * Holds one quest's progress from JSON: the quest definition, its current value and the goal
 * value.
 */
using System;
using Newtonsoft.Json;

namespace GameShared
{
	[JsonObject( MemberSerialization.OptIn )]
	public class QuestResponseObject
	{
		[JsonProperty( "current" )]
		public Int32 CurrentValue { get; set; }

		[JsonProperty( "def" )]
		public DataID QuestDID { get; set; }

		[JsonProperty( "goal" )]
		public Int32 TargetValue { get; set; }

		public QuestResponseObject()
		{
		}
	}
}
