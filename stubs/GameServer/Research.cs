// Stands in for the game's research service ("research"): a tech researched to the rank asked for in the player's
// research bag, its timer the tech's TimeProgressionDID row at that rank (zero without one), done at once when
// instant, finished with gold or sped up with items. The research bag's GET is the inventory's. Only what the request
// says was paid (gold_amount) is taken. Answers are the changed items (InventoryResponse).
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace StandIns
{
    internal sealed class Research
    {
        private readonly Inventory inventory;

        public Research(Inventory inventory)
        {
            this.inventory = inventory;
        }

        public Reply Serve(Player player, string method, string path, JToken json)
        {
            // v1/player/{player}/tech[/{tech}/{speedup|finish}]
            string[] parts = path.Split('/');
            if (method != "POST" || parts.Length < 4 || parts[1] != "player" || parts[2] != player.Id.ToString() || parts[3] != "tech")
            {
                return null;
            }
            var changed = new List<(string, JObject)>();
            lock (player.Lock)
            {
                long tech = parts.Length > 4 ? long.Parse(parts[4]) : (long)json["tech_def"];
                JObject item = this.inventory.Bag(player, "research").FirstOrDefault(i => (long)i["item_def"] == tech)
                    ?? this.inventory.Add(player, "research", tech, 1, new JObject { ["level"] = 0 });
                switch (parts.Length > 5 ? parts[5] : "")
                {
                    case "":
                        if ((bool?)json["is_instant"] ?? false)
                        {
                            item["level"] = (int)json["rank"];
                        }
                        else
                        {
                            Inventory.Time(item, Inventory.Progression(Inventory.Row("TechTable", tech)?["TimeProgressionDID"], (int)json["rank"]));
                        }
                        changed.Add(("research", item));
                        changed.AddRange(this.inventory.Pay(player, json));
                        break;
                    case "speedup":
                        changed.AddRange(this.inventory.SpeedUp(player, "research", item, (long)json["item_def"], (long)json["quantity"]));
                        break;
                    case "finish":
                        changed.AddRange(this.inventory.Finish(player, "research", item));
                        changed.AddRange(this.inventory.Pay(player, json));
                        break;
                    default:
                        return null;
                }
            }
            return Reply.Json(this.inventory.Answer(player, changed));
        }
    }
}
