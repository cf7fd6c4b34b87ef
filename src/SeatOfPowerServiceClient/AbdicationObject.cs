/*
 * JSON body of an abdication POST, naming the map, the seat's node definition and the seat ID as
 * map_id, sop_def and sop_id.
 */
using Newtonsoft.Json;
using Turbine.ComponentModel;

namespace SeatOfPowerServiceClient
{
	[JsonObject(MemberSerialization.OptIn)]
	public class AbdicationObject : SealableObject
	{
		public AbdicationObject(long map, long nodeDef, long seatID)
		{
			MapID = map;
			SOPDef = nodeDef;
			SOPID = seatID;
		}

		[JsonProperty("map_id")]
		public long MapID { get; set; }

		[JsonProperty("sop_def")]
		public long SOPDef { get; set; }	

		[JsonProperty("sop_id")]
		public long SOPID { get; set; }
	}
}
