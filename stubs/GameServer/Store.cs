// Stands in for the game's in-game store and real-money offer services ("ingamestore", "offer"). A store purchase
// puts item_amount of its StoreItemTable row's Item in the item's bag, or with "use" gives what using them gives (see
// Items.Gain), and takes from the wallet what the request says was paid. Real-money offers: none are on offer, and a
// purchase claim is never paid (there is no store to verify a receipt with).
using System.Collections.Generic;
using GameShared;
using Newtonsoft.Json.Linq;

namespace StandIns
{
    internal sealed class Store
    {
        private readonly Inventory inventory;
        private readonly Items items;

        public Store(Inventory inventory, Items items)
        {
            this.inventory = inventory;
            this.items = items;
        }

        public Reply Serve(Player player, string service, string method, string path, JToken json)
        {
            // ingamestore: v1/player/{player}/item; offer: v1/player/{player}
            if (service == "offer" && path == $"v1/player/{player.Id}")
            {
                return method == "GET" ? Reply.Json(new JObject { ["available_offers"] = new JArray() })
                    : Reply.Problem(402, "Payment Required", "The purchase was not paid.", "ERROR_RECEIPT_INVALID");
            }
            if (service != "ingamestore" || method != "POST" || path != $"v1/player/{player.Id}/item")
            {
                return null;
            }
            JObject entry = Inventory.Row("StoreItemTable", (long)json["catalog_def"]);
            if (entry?["Item"] == null)
            {
                return Reply.Problem(404, "Not Found", "No such catalog entry.", "ERROR_CATALOG_NOT_FOUND");
            }
            var changed = new List<(string, JObject)>();
            lock (player.Lock)
            {
                long item = DataID.GetOrCreate((string)entry["Item"]["Name"]).ID;
                changed.AddRange((bool?)json["use"] ?? false ? this.items.Gain(player, item, (long)json["item_amount"])
                    : this.inventory.Give(player, new[] { (item, (long)json["item_amount"]) }));
                changed.AddRange(this.inventory.Pay(player, json));
            }
            return Reply.Json(this.inventory.Answer(player, changed));
        }
    }
}
