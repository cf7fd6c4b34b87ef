// Stands in for the game's healing service ("healing"): wounded troops moved into the player's healing bag as one
// healing set (its timer the units' TroopTable row HealingTime, zero without one), which goes back to the army once
// it runs out (see Inventory.Settle), finished, sped up with items, cancelled back to the wounded, or healed at once
// into the army. A GET answers the running set, or an empty body while nothing heals (HealingModel reads that as no
// healing). Answers are the client's HealingResponse ({inventory_response, start_time, finish_time, healing_tx})
// or the changed items.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace StandIns
{
    internal sealed class Healing
    {
        private readonly Inventory inventory;

        public Healing(Inventory inventory)
        {
            this.inventory = inventory;
        }

        public Reply Serve(Player player, string method, string path, JToken json)
        {
            // v1/player/{player}[/healingSet|/army|/speedupTarget|/finishTarget]
            string[] parts = path.Split('/');
            if (parts.Length < 3 || parts[1] != "player" || parts[2] != player.Id.ToString())
            {
                return null;
            }
            var changed = new List<(string Bag, JObject Item)>();
            lock (player.Lock)
            {
                this.inventory.Settle(player);
                List<JObject> healing = this.inventory.Bag(player, "healing");
                switch (method + " " + (parts.Length > 3 ? parts[3] : ""))
                {
                    case "GET ":
                        return healing.Count == 0 ? new Reply() : this.HealingAnswer(player, healing, healing.Select(i => ("healing", i)));
                    case "POST healingSet":
                    {
                        var troops = ((JObject)json["troops"]).Properties().Select(t => (Def: long.Parse(t.Name), Count: (long)t.Value)).ToList();
                        long seconds = (long)troops.Sum(t => t.Count * ((double?)Inventory.Row("TroopTable", t.Def)?["HealingTime"] ?? 0));
                        string tx = Guid.NewGuid().ToString();
                        foreach (var troop in troops)
                        {
                            changed.Add(this.inventory.Stack(player, "wounded", troop.Def, -troop.Count));
                            JObject set = this.inventory.Stack(player, "healing", troop.Def, troop.Count).Item;
                            Inventory.Time(set, seconds);
                            set["healing_tx"] = tx;
                        }
                        // The client applies it as a full update of both bags: all of them, with the wounded troops
                        // all taken into healing listed as deleted.
                        changed.AddRange(this.inventory.Bag(player, "wounded").Concat(healing).Where(i => !changed.Any(c => c.Item == i))
                            .Select(i => (healing.Contains(i) ? "healing" : "wounded", i)));
                        return this.HealingAnswer(player, healing.ToList(), changed);
                    }
                    case "POST army":
                        foreach (JProperty troop in ((JObject)json["troops"]).Properties())
                        {
                            changed.Add(this.inventory.Stack(player, "wounded", long.Parse(troop.Name), -(long)troop.Value));
                            changed.Add(this.inventory.Stack(player, "army", long.Parse(troop.Name), (long)troop.Value));
                        }
                        break;
                    case "DELETE healingSet":
                        foreach (JObject set in healing.ToList())
                        {
                            changed.Add(("healing", this.inventory.Remove(player, "healing", set)));
                            changed.Add(this.inventory.Stack(player, "wounded", (long)set["item_def"], (long)set["quantity"]));
                        }
                        break;
                    case "PATCH finishTarget":
                        foreach (JObject set in healing.ToList())
                        {
                            changed.AddRange(this.inventory.Finish(player, "healing", set));
                        }
                        break;
                    case "PATCH speedupTarget":
                        if (healing.Count > 0)
                        {
                            // The set's units share one timer.
                            changed.AddRange(this.inventory.SpeedUp(player, "healing", healing[0], (long)json["item_def"], (long)json["item_amount"]).Where(c => c.Bag != "healing"));
                            foreach (JObject set in healing.Skip(1))
                            {
                                set["in_progress"] = healing[0]["in_progress"].DeepClone();
                            }
                        }
                        changed.AddRange(healing.Select(i => ("healing", i)));
                        return this.HealingAnswer(player, healing.ToList(), changed);
                    default:
                        return null;
                }
            }
            return Reply.Json(this.inventory.Answer(player, changed));
        }

        /// <summary>The healing set's answer: the items and the set's times, read before a set that ran out is
        /// finished.</summary>
        private Reply HealingAnswer(Player player, List<JObject> sets, IEnumerable<(string, JObject)> items)
        {
            JObject set = sets.FirstOrDefault(i => i["in_progress"] != null);
            return Reply.Json(new JObject
            {
                ["inventory_response"] = this.inventory.Answer(player, items),
                ["start_time"] = set?["in_progress"]?["start_time"],
                ["finish_time"] = set?["in_progress"]?["finish_time"],
                ["healing_tx"] = set?["healing_tx"],
            });
        }
    }
}
