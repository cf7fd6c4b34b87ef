// Stands in for the game's harvest service ("harvest"): a resource building's produce (its BuildingTable row's
// CurrencyProductionByLevel rate per hour at its level, times the hours since it was built or last harvested) put in
// the wallet; a harvest boost on a building for its item's BoostDuration seconds, the item taken (or, for a catalog
// entry, its gold cost from the wallet). Boosts are answered as the client's harvest_boosts_response list, with the
// changed items as inventory_response.
using System;
using System.Collections.Generic;
using System.Linq;
using GameShared;
using Newtonsoft.Json.Linq;

namespace StandIns
{
    internal sealed class Harvest
    {
        private readonly Inventory inventory;

        public Harvest(Inventory inventory)
        {
            this.inventory = inventory;
        }

        public Reply Serve(Player player, string method, string path, JToken json)
        {
            // v1/player/{player}[/building/{id}[/boost]]
            string[] parts = path.Split('/');
            if (parts.Length < 3 || parts[1] != "player" || parts[2] != player.Id.ToString())
            {
                return null;
            }
            var changed = new List<(string Bag, JObject Item)>();
            lock (player.Lock)
            {
                JObject boosts = (JObject)player.Documents.GetOrAdd("harvest:boosts", _ => new JObject());
                if (method == "GET" && parts.Length == 3)
                {
                    return Reply.Json(new JObject { ["harvest_boosts_response"] = Boosts(boosts) });
                }
                string bag = null;
                JObject building = parts.Length > 4 && parts[3] == "building" && long.TryParse(parts[4], out long id) ? this.inventory.Find(player, id, out bag) : null;
                if (building == null)
                {
                    return null;
                }
                DateTime now = DateTime.UtcNow;
                if (method == "PATCH" && parts.Length == 5)
                {
                    JToken production = Inventory.Row("BuildingTable", (long)building["item_def"])?["CurrencyProductionByLevel"];
                    DateTime since = (DateTime?)building["last_used"] ?? now;
                    long amount = (long)(Inventory.Progression(production?["Progression"], (int)building["level"]) * (now - since).TotalHours);
                    building["last_used"] = now;
                    changed.Add((bag, building));
                    if (production?["Item"] != null)
                    {
                        changed.Add(this.inventory.Stack(player, "wallet", DataID.GetOrCreate((string)production["Item"]["Name"]).ID, amount));
                    }
                    return Reply.Json(this.inventory.Answer(player, changed));
                }
                if (method == "POST" && parts.Length == 6 && parts[5] == "boost")
                {
                    long item = (long?)json["item_def"] ?? 0;
                    JObject catalog = Inventory.Row("StoreItemTable", (long?)json["catalog_def"] ?? 0);
                    if (catalog != null)
                    {
                        item = DataID.GetOrCreate((string)catalog["Item"]["Name"]).ID;
                        changed.AddRange(this.inventory.Pay(player, new JObject { ["gold_amount"] = catalog["GoldCost"] }));
                    }
                    else
                    {
                        changed.Add(this.inventory.Stack(player, "item", item, -1));
                    }
                    string key = building["id"].ToString();
                    DateTime end = (DateTime?)boosts[key] > now ? (DateTime)boosts[key] : now;
                    boosts[key] = end.AddSeconds((long?)Inventory.Row("ItemTable", item)?["BoostDuration"] ?? 0);
                    return Reply.Json(new JObject { ["inventory_response"] = this.inventory.Answer(player, changed), ["harvest_boosts_response"] = Boosts(boosts) });
                }
            }
            return null;
        }

        private static JArray Boosts(JObject boosts) =>
            new JArray(boosts.Properties().Select(b => new JObject { ["building_id"] = long.Parse(b.Name), ["boost_end_time"] = b.Value }));
    }
}
