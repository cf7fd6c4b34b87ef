// Stands in for the game's crafting service ("crafting"): equipment forged from a recipe in the forge (the item the
// recipe is, in the player's crafting bag, its timer the RecipeTable row's Time, zero without one), the materials and
// the base equipment the request names taken; finished (done, waiting to be collected), sped up with items, collected
// into the equipment bag; equipment equipped into a paper doll slot or taken off it. The materials' and paper doll's
// GETs are the inventory's. Only what the request says was paid (item_amount on a finish) is taken. Answers are the
// changed items; equipping answers the whole equipment and paper doll bags, which the client applies as a full update.
using System.Collections.Generic;
using System.Linq;
using GameShared;
using Newtonsoft.Json.Linq;

namespace StandIns
{
    internal sealed class Crafting
    {
        private readonly Inventory inventory;

        public Crafting(Inventory inventory)
        {
            this.inventory = inventory;
        }

        public Reply Serve(Player player, string method, string path, JToken json)
        {
            // v1/player/{player}/equipment[/{id}], .../slot/{n}, .../{speedupTarget|finishTarget}/{id}
            string[] parts = path.Split('/');
            if (parts.Length < 4 || parts[1] != "player" || parts[2] != player.Id.ToString())
            {
                return null;
            }
            var changed = new List<(string Bag, JObject Item)>();
            lock (player.Lock)
            {
                string bag = null;
                JObject target = parts.Length > 4 && long.TryParse(parts[4], out long id) ? this.inventory.Find(player, id, out bag) : null;
                switch (method + " " + parts[3] + (parts.Length > 4 ? " id" : ""))
                {
                    case "POST equipment":
                    {
                        long recipe = (long)json["recipe_def"];
                        foreach (JProperty material in (json["materials"] as JObject)?.Properties() ?? Enumerable.Empty<JProperty>())
                        {
                            changed.Add(this.inventory.Stack(player, "material", long.Parse(material.Name), -(long)material.Value));
                        }
                        string baseBag;
                        JObject baseEquipment = this.inventory.Find(player, (long?)json["base_equipment"] ?? 0, out baseBag);
                        if (baseEquipment != null)
                        {
                            changed.Add((baseBag, this.inventory.Remove(player, baseBag, baseEquipment)));
                        }
                        JObject craft = this.inventory.Add(player, "crafting", recipe, 1, new JObject { ["level"] = 1, ["forge"] = json["forge_building"] });
                        Inventory.Time(craft, (long?)Inventory.Row("RecipeTable", recipe)?["Time"] ?? 0, (long?)json["forge_building"] ?? 0);
                        changed.Add(("crafting", craft));
                        changed.AddRange(this.Forge(player, craft));
                        break;
                    }
                    case "PUT equipment id":
                        if (bag != "crafting")
                        {
                            return null;
                        }
                        changed.Add((bag, this.inventory.Remove(player, bag, target)));
                        changed.Add(("equipment", this.inventory.Add(player, "equipment", (long)target["item_def"], 1, new JObject { ["level"] = target["level"] })));
                        changed.AddRange(this.Forge(player, target));
                        break;
                    case "PATCH finishTarget id":
                        target.Remove("in_progress");
                        changed.Add((bag, target));
                        changed.AddRange(this.inventory.Pay(player, new JObject { ["gold_amount"] = json?["item_amount"] }));
                        break;
                    case "PATCH speedupTarget id":
                        changed.AddRange(this.inventory.SpeedUp(player, bag, target, (long)json["item_def"], (long)json["item_amount"]));
                        break;
                    case "POST slot id":
                    {
                        // What the slot holds goes back to the equipment bag; the item named goes into the slot.
                        int slot = int.Parse(parts[4]);
                        foreach (JObject worn in this.inventory.Bag(player, ReservedDataID.PaperDoll.Name).Where(i => (int?)i["slot"] == slot).ToList())
                        {
                            this.inventory.Bag(player, ReservedDataID.PaperDoll.Name).Remove(worn);
                            this.inventory.Bag(player, "equipment").Add(worn);
                        }
                        JObject item = this.inventory.Find(player, (long?)json?["item_id"] ?? 0, out bag);
                        if (item != null && bag == "equipment")
                        {
                            this.inventory.Bag(player, bag).Remove(item);
                            item["slot"] = slot;
                            this.inventory.Bag(player, ReservedDataID.PaperDoll.Name).Add(item);
                        }
                        return Reply.Json(this.inventory.Answer(player, "equipment", ReservedDataID.PaperDoll.Name));
                    }
                    default:
                        return null;
                }
            }
            return Reply.Json(this.inventory.Answer(player, changed));
        }

        /// <summary>The forge the craft is made in (its building entry reads the crafting bag).</summary>
        private IEnumerable<(string, JObject)> Forge(Player player, JObject craft)
        {
            string bag;
            JObject forge = this.inventory.Find(player, (long?)craft["forge"] ?? 0, out bag);
            return forge == null ? Enumerable.Empty<(string, JObject)>() : new[] { (bag, forge) };
        }
    }
}
