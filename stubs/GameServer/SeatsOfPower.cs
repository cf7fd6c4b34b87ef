// Stands in for the game's servers: the seats of power service. GET v1/location?map_id&seats&owner_id answers the
// seats asked for (all the rows of SeatOfPowerTable without "seats"), each as {owner, bubble, Titles}: no march
// takes a seat here, so every seat is unowned and a search by owner finds none.
using System;
using System.Linq;
using GameShared;
using Newtonsoft.Json.Linq;

namespace StandIns
{
    internal sealed partial class Services
    {
        private Reply SeatsOfPower(string method, string path, System.Collections.Specialized.NameValueCollection query)
        {
            if (method != "GET" || path != "v1/location")
            {
                return null;
            }
            var rows = Inventory.RowNames("SeatOfPowerTable").Select(name => DataID.GetOrCreate(name).ID.ToString());
            string[] asked = query["seats"]?.Split(',');
            var seats = new JObject();
            foreach (string seat in rows.Where(r => asked == null || asked.Contains(r)).Where(r => query["owner_id"] == null))
            {
                seats[seat] = new JObject();
            }
            return Reply.Json(new JObject { ["seats"] = seats, ["metadata"] = new JObject { ["owners"] = new JObject() } });
        }
    }
}
