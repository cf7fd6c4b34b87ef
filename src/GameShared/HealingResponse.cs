/*
 * JSON shape of a healing result: inventory response, start and finish times and transaction ID,
 * each mapped by opt-in serialization to a snake_case key.
 */
using System;
using Newtonsoft.Json;

namespace GameShared
{
	[JsonObject(MemberSerialization.OptIn)]
	public class HealingResponse
	{
		[JsonProperty("inventory_response")]
		public InventoryResponse InventoryResult { get; set; }
		[JsonProperty("start_time")]
		public DateTime StartTime { get; set; }
		[JsonProperty("finish_time")]
		public DateTime FinishTime { get; set; }
		[JsonProperty("healing_tx")]
		public Guid HealingTransactionID { get; set; }

		public HealingResponse ()
		{
		}
	}
}
