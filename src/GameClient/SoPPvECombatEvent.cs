/*
 * Adds the seat of power node, plus the NPC's health before and after, to a PvE combat event.
 */
using GameShared;
using Newtonsoft.Json;
using Turbine;

namespace GameClient
{
    [FeedServiceClient.FeedEventData("sop_pve")]
    [JsonObject(MemberSerialization.OptIn)]
    public class SoPPvECombatEvent : PvECombatEvent
    {
        [JsonProperty("node_def")]
        private long NodeDef
        {
            get { return NodeDID.ID; }
            // Deserializing node_def resolves the raw id to a DataID and fetches that id's seat
            // metadata, so NodeDID and SeatData are filled together. The getter writes NodeDID's
            // id back out.
            set{
                NodeDID = DataIDService.Current.GetDataIDByID(value);
                SeatData = StaticDataProvider.Get<SeatOfPowerTable>().Get(value);
            }
        }
        public DataID NodeDID { get; set; }
        public SeatOfPowerMetadata SeatData {get; set;}

        [JsonProperty("npc_old_health")]
        public double HealthOld { get; set; }
        [JsonProperty("npc_new_health")]
        public double HealthNew { get; set; }

        public SoPPvECombatEvent()
        {
        }
    }
}
