// Stands in for the game's troop service ("troop"): troops (or traps) trained in a building as a training set in the
// bag "<building def id>_training" (BuildingModelEntry reads it), the building producing it while it runs (its timer
// the unit's TroopTable row TrainingTime per unit, zero without one); collected or finished into the army (or the
// traps), sped up with items, and troops or wounded dismissed. The troops' GET is the inventory's. Only what the
// request says was paid (gold_amount, item_amount on a finish) is taken. Answers are the changed items.
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace StandIns
{
    internal sealed class Troops
    {
        private readonly Inventory inventory;

        public Troops(Inventory inventory)
        {
            this.inventory = inventory;
        }

        public Reply Serve(Player player, string method, string path, JToken json)
        {
            // v1/player/{player}/building/{building}/trainingSet[/{set}], .../troop/{def}, .../{speedupTarget|finishTarget}/{set}
            string[] parts = path.Split('/');
            if (parts.Length < 5 || parts[1] != "player" || parts[2] != player.Id.ToString())
            {
                return null;
            }
            var changed = new List<(string Bag, JObject Item)>();
            lock (player.Lock)
            {
                string bag = null;
                JObject target = long.TryParse(parts[4], out long id) ? this.inventory.Find(player, id, out bag) : null;
                switch (method + " " + parts[3] + (parts.Length > 6 ? " set" : parts.Length > 5 ? " " + parts[5] : ""))
                {
                    case "POST building trainingSet":
                    {
                        long unit = (long)json["troop_def"], amount = (long)json["troop_amount"];
                        if ((bool?)json["is_instant"] ?? false)
                        {
                            changed.Add(this.inventory.Stack(player, UnitBag(unit), unit, amount));
                        }
                        else
                        {
                            string training = (long)target["item_def"] + "_training";
                            JObject set = this.inventory.Add(player, training, unit, amount);
                            Inventory.Time(set, amount * ((long?)Inventory.Row("TroopTable", unit)?["TrainingTime"] ?? 0), (long)target["id"]);
                            target["producing_id"] = set["id"];
                            changed.Add((training, set));
                        }
                        changed.Add((bag, target));
                        changed.AddRange(this.inventory.Pay(player, json));
                        break;
                    }
                    case "PUT building set":
                        changed.AddRange(this.Collect(player, long.Parse(parts[6])));
                        break;
                    case "PATCH finishTarget":
                        changed.AddRange(this.Collect(player, id));
                        changed.AddRange(this.inventory.Pay(player, new JObject { ["gold_amount"] = json?["item_amount"] }));
                        break;
                    case "PATCH speedupTarget":
                        changed.AddRange(this.inventory.SpeedUp(player, bag, target, (long)json["item_def"], (long)json["item_amount"]));
                        break;
                    case "PATCH troop":
                        changed.Add(this.inventory.Stack(player, (bool?)json["wounded"] ?? false ? "wounded" : UnitBag(id), id, (long)json["quantity"]));
                        break;
                    default:
                        return null;
                }
            }
            return Reply.Json(this.inventory.Answer(player, changed));
        }

        /// <summary>A training set's units into the army (or the traps); its building no longer producing.</summary>
        private IEnumerable<(string, JObject)> Collect(Player player, long setId)
        {
            string training;
            JObject set = this.inventory.Find(player, setId, out training);
            if (set == null)
            {
                return Enumerable.Empty<(string, JObject)>();
            }
            var changed = new List<(string, JObject)> { (training, this.inventory.Remove(player, training, set)) };
            changed.Add(this.inventory.Stack(player, UnitBag((long)set["item_def"]), (long)set["item_def"], (long)set["quantity"]));
            string bag;
            JObject building = this.inventory.Find(player, (long?)set["in_progress"]?["producer_id"] ?? 0, out bag);
            if (building != null)
            {
                building["producing_id"] = 0;
                changed.Add((bag, building));
            }
            return changed;
        }

        private static string UnitBag(long unit) => Inventory.Row("TrapTable", unit) != null ? "trap" : "army";
    }
}
