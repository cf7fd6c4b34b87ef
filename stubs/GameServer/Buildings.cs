// Stands in for the game's building service ("building"): a building placed in its platform's bag (its BuildingTable
// row's PlatformType), in the slot the request names on buildingExternal (a buildingFixed one has none), upgraded, its
// construction cancelled, demolished, finished with gold or sped up with items, each on the player's permanent builder.
// A construction's timer is its row's TimeToUpgrade for the level it builds (zero without one); an instant one is done
// at once. Only what the request says was paid (gold_amount, item_amount on a finish) is taken from the wallet. Answers
// are the changed items (InventoryResponse).
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace StandIns
{
    internal sealed class Buildings
    {
        private readonly Inventory inventory;

        public Buildings(Inventory inventory)
        {
            this.inventory = inventory;
        }

        public Reply Serve(Player player, string method, string path, JToken json)
        {
            // v1/player/{player}/building[/{id}[/production]], v1/player/{player}/{speedupTarget|finishTarget}/{id}
            string[] parts = path.Split('/');
            if (parts.Length < 4 || parts[1] != "player" || parts[2] != player.Id.ToString())
            {
                return null;
            }
            var changed = new List<(string Bag, JObject Item)>();
            lock (player.Lock)
            {
                if (method == "POST" && parts.Length == 4 && parts[3] == "building")
                {
                    long def = (long)json["building_def"];
                    JObject row = Inventory.Row("BuildingTable", def);
                    string bag = (string)row?["PlatformType"]?["Name"] ?? "buildingExternal";
                    JObject building = this.inventory.Add(player, bag, def, 1, new JObject { ["level"] = 0 });
                    if (bag == "buildingExternal")
                    {
                        building["slot"] = (int?)json["slot"] ?? 0;
                    }
                    changed.AddRange(this.Build(player, bag, building, row, (bool?)json["is_instant"] ?? false));
                    changed.AddRange(this.inventory.Pay(player, json));
                    return this.Answer(player, changed);
                }
                string target = null;
                JObject item = parts.Length > 4 && long.TryParse(parts[4], out long id) ? this.inventory.Find(player, id, out target) : null;
                if (item == null || (target != "buildingFixed" && target != "buildingExternal"))
                {
                    return null;
                }
                switch (method + " " + parts[3] + (parts.Length > 5 ? "/" + parts[5] : ""))
                {
                    case "PATCH building":
                        changed.AddRange(this.Build(player, target, item, Inventory.Row("BuildingTable", (long)item["item_def"]), (bool?)json?["is_instant"] ?? false));
                        changed.AddRange(this.inventory.Pay(player, json));
                        break;
                    case "DELETE building/production":
                        item.Remove("in_progress");
                        changed.AddRange(this.FreeBuilder(player, (long)item["id"]));
                        changed.Add((int)item["level"] == 0 ? (target, this.inventory.Remove(player, target, item)) : (target, item));
                        break;
                    case "DELETE building":
                        changed.AddRange(this.FreeBuilder(player, (long)item["id"]));
                        changed.Add((target, this.inventory.Remove(player, target, item)));
                        break;
                    case "PATCH finishTarget":
                        changed.AddRange(this.inventory.Finish(player, target, item));
                        changed.AddRange(this.inventory.Pay(player, new JObject { ["gold_amount"] = json?["item_amount"] }));
                        break;
                    case "PATCH speedupTarget":
                        changed.AddRange(this.inventory.SpeedUp(player, target, item, (long)json["item_def"], (long)json["item_amount"]));
                        break;
                    default:
                        return null;
                }
            }
            return this.Answer(player, changed);
        }

        /// <summary>Starts the building's construction to its next level on a free builder, or does it at once.</summary>
        private IEnumerable<(string, JObject)> Build(Player player, string bag, JObject building, JObject row, bool instant)
        {
            var changed = new List<(string, JObject)>();
            long seconds = Inventory.Progression(row?["TimeToUpgrade"], (int)building["level"] + 1);
            if (instant)
            {
                building["level"] = (int)building["level"] + 1;
                building["last_used"] = System.DateTime.UtcNow;
            }
            else
            {
                JObject builder = this.inventory.Bag(player, "builder").FirstOrDefault(b => ((long?)b["producing_id"] ?? 0) == 0);
                Inventory.Time(building, seconds, (long?)builder?["id"] ?? 0);
                if (builder != null)
                {
                    builder["producing_id"] = building["id"];
                    changed.Add(("builder", builder));
                }
            }
            changed.Insert(0, (bag, building));
            return changed;
        }

        private IEnumerable<(string, JObject)> FreeBuilder(Player player, long building)
        {
            foreach (JObject builder in this.inventory.Bag(player, "builder").Where(b => (long?)b["producing_id"] == building))
            {
                builder["producing_id"] = 0;
                yield return ("builder", builder);
            }
        }

        private Reply Answer(Player player, IEnumerable<(string, JObject)> changed) => Reply.Json(this.inventory.Answer(player, changed));
    }
}
