/*
 * Adds the seat of power node to a PvP combat event.
 */
using GameShared;
using Newtonsoft.Json;
using Turbine;

namespace GameClient
{
    [FeedServiceClient.FeedEventData("sop_pvp")]
    [JsonObject(MemberSerialization.OptIn)]
    public class SoPPvPCombatEvent : PvPCombatEvent
    {
        [JsonProperty("node_def")]
        private long NodeDef
        {
            get { return NodeDID.ID; }
            // Deserializing node_def fills both NodeDID and SeatData from the same raw id, and
            // serializing writes NodeDID's id back.
            set
            {
                NodeDID = DataIDService.Current.GetDataIDByID(value);
                SeatData = StaticDataProvider.Get<SeatOfPowerTable>().Get(value);
            }
        }
        public DataID NodeDID { get; set; }
        public SeatOfPowerMetadata SeatData { get; set; }

        public SoPPvPCombatEvent()
        {
        }
    }
}
