// Stands in for the game's servers: teleporting with an item (PATCH item v1/player/{p}/home, body {item_def,
// location?, map_id}): spends one of the player's teleport items (bag "item"), moves the home to the location asked
// for (refused with ERROR_CLIENT_INVALID_LOCATION where another node stands) or, without one, to the next free tile,
// tells the player's feed (map_changehome) and answers {inventory_response, teleport_response: {location, node_id}}.
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace StandIns
{
    internal sealed partial class Services
    {
        private Reply Teleport(Player player, JToken json)
        {
            long itemDef = (long?)json?["item_def"] ?? 0;
            JObject location = json?["location"] as JObject;
            JObject item;
            lock (player.Lock)
            {
                item = this.inventory.Bag(player, "item").FirstOrDefault(i => (long)i["item_def"] == itemDef && (long)i["quantity"] > 0);
            }
            if (item == null)
            {
                return Reply.Problem(400, "Bad Request", "The player holds no such teleport item.", "ERROR_ITEM_NOT_FOUND");
            }
            if (location != null && this.MapNodes().Any(n => (string)n["owner_id"] != player.Id.ToString() && Overlaps((JObject)n["location"], (int)location["x"], (int)location["y"], 2, 2)))
            {
                return Reply.Problem(400, "Bad Request", "Another node stands there.", "ERROR_CLIENT_INVALID_LOCATION");
            }

            JObject spent;
            lock (player.Lock)
            {
                item["quantity"] = (long)item["quantity"] - 1;
                spent = (long)item["quantity"] == 0 ? this.inventory.Remove(player, "item", item) : item;
            }
            this.MoveHome(player, location == null ? ((int?)null, (int?)null) : ((int?)location["x"], (int?)location["y"]));
            JObject home = this.HomeNode(player);
            this.feed.PublishToPlayer(player.Id, "home", new JObject { ["type"] = "map_changehome", ["node_id"] = home["node_id"] });
            return Reply.Json(new JObject
            {
                ["inventory_response"] = this.inventory.Answer(player, new List<(string, JObject)> { ("item", spent) }),
                ["teleport_response"] = new JObject
                {
                    ["location"] = new JObject { ["x"] = home["location"]["x"], ["y"] = home["location"]["y"] },
                    ["node_id"] = home["node_id"],
                },
            });
        }
    }
}
