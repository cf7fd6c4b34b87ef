// Stands in for the game's item, boost and stamina services ("item", "boost", "stamina"): items used from the
// player's bags (item_amount is the change, negative for a use): an item box gives its ItemTable row's ItemGained (a
// timed builder or researcher in its slot when the row has a TempItemGainedDuration, see Gain), a reward box its
// RewardDID's rewards (the client's ItemRewardResponse with the fulfil listing), a stamina item its Stamina
// (ItemStaminaResponse), a buff or a boost item its BoostGranted in the boosts bag for its Duration or BoostDuration
// seconds, added to what is left of a running one. The boosts bag's GET is the inventory's; the stamina GET answers
// the player's stamina. Answers are the changed items (InventoryResponse) unless said.
using System;
using System.Collections.Generic;
using System.Linq;
using GameShared;
using Newtonsoft.Json.Linq;

namespace StandIns
{
    internal sealed class Items
    {
        private readonly Inventory inventory;

        public Items(Inventory inventory)
        {
            this.inventory = inventory;
        }

        public Reply Serve(Player player, string service, string method, string path, JToken json)
        {
            // v1/player/{player}[/item/{id}|/box/{id}|/stamina|/buff]
            string[] parts = path.Split('/');
            if (parts.Length < 3 || parts[1] != "player" || parts[2] != player.Id.ToString())
            {
                return null;
            }
            var changed = new List<(string Bag, JObject Item)>();
            lock (player.Lock)
            {
                string bag = null;
                JObject item = parts.Length > 4 && long.TryParse(parts[4], out long id) ? this.inventory.Find(player, id, out bag) : null;
                switch (service + " " + method + " " + (parts.Length > 3 ? parts[3] : ""))
                {
                    case "item PATCH item":
                    {
                        long used = -(long)json["item_amount"];
                        changed.Add(this.inventory.Stack(player, bag, (long)item["item_def"], -used));
                        changed.AddRange(this.Gain(player, (long)item["item_def"], used));
                        break;
                    }
                    case "item PATCH box":
                    {
                        long used = -(long)json["item_amount"];
                        changed.Add(this.inventory.Stack(player, bag, (long)item["item_def"], -used));
                        JToken reward = Inventory.Row("ItemTable", (long)item["item_def"])?["RewardDID"];
                        var rewards = reward == null ? new List<(long, long)>()
                            : Inventory.Rewards(DataID.GetOrCreate((string)reward["Name"]).ID).Select(r => (r.Def, r.Quantity * used)).ToList();
                        changed.AddRange(this.inventory.Give(player, rewards));
                        return Reply.Json(new JObject
                        {
                            ["inventory_response"] = this.inventory.Answer(player, changed),
                            ["fulfill_response"] = new JObject { ["recipients"] = new JObject { [player.Id.ToString()] = Inventory.Listing(rewards) } },
                        });
                    }
                    case "item PATCH stamina":
                    {
                        long def = (long)json["stamina_item_def"], used = -(long)json["item_amount"];
                        changed.Add(this.inventory.Stack(player, "item", def, -used));
                        JObject stamina = Stamina(player);
                        stamina["stamina"] = (long)stamina["stamina"] + used * ((long?)Inventory.Row("ItemTable", def)?["Stamina"] ?? 0);
                        return Reply.Json(new JObject { ["inventory_response"] = this.inventory.Answer(player, changed), ["stamina_response"] = stamina.DeepClone() });
                    }
                    case "item POST buff":
                        changed.AddRange(this.Boost(player, (long)json["item_def"], -(long)json["item_amount"], "Duration"));
                        break;
                    case "boost POST ":
                        changed.AddRange(this.Boost(player, (long)json["item_def"], (bool?)json["use_gold"] ?? false ? 0 : 1, "BoostDuration"));
                        break;
                    case "stamina GET ":
                        return Reply.Json(Stamina(player).DeepClone());
                    default:
                        return null;
                }
            }
            return Reply.Json(this.inventory.Answer(player, changed));
        }

        /// <summary>What using <paramref name="used"/> of an item box gives: its ItemGained, or, with a
        /// TempItemGainedDuration (a builder or researcher for a time), the gained item in its bag's TempItemGainedSlot,
        /// its buff_end_time that many seconds later for each, added to what is left of it.</summary>
        public IEnumerable<(string, JObject)> Gain(Player player, long itemDef, long used)
        {
            JObject row = Inventory.Row("ItemTable", itemDef);
            if (row?["ItemGained"]?["Item"] == null)
            {
                return new List<(string, JObject)>();
            }
            long gained = DataID.GetOrCreate((string)row["ItemGained"]["Item"]["Name"]).ID;
            if (row["TempItemGainedDuration"] == null)
            {
                return this.inventory.Give(player, new[] { (gained, used * ((long?)row["ItemGained"]["Quantity"] ?? 1)) });
            }
            string bag = (string)Inventory.Row("ItemTable", gained)?["DefaultBag"]?["Name"] ?? "item";
            int slot = (int?)row["TempItemGainedSlot"] ?? 0;
            DateTime now = DateTime.UtcNow;
            JObject temporary = this.inventory.Bag(player, bag).FirstOrDefault(i => (long)i["item_def"] == gained && ((int?)i["slot"] ?? 0) == slot)
                ?? this.inventory.Add(player, bag, gained, 1, new JObject { ["slot"] = slot, ["buff_end_time"] = now });
            DateTime end = (DateTime)temporary["buff_end_time"] > now ? (DateTime)temporary["buff_end_time"] : now;
            temporary["buff_end_time"] = end.AddSeconds(used * (long)row["TempItemGainedDuration"]);
            return new List<(string, JObject)> { (bag, temporary) };
        }

        /// <summary>Uses <paramref name="used"/> of the item: its BoostGranted runs <paramref name="duration"/> seconds
        /// (its row's field) longer for each.</summary>
        private IEnumerable<(string, JObject)> Boost(Player player, long itemDef, long used, string duration)
        {
            var changed = new List<(string, JObject)>();
            if (used != 0)
            {
                changed.Add(this.inventory.Stack(player, "item", itemDef, -used));
            }
            JObject row = Inventory.Row("ItemTable", itemDef);
            long boostDef = DataID.GetOrCreate((string)row?["BoostGranted"]?["Name"] ?? "").ID;
            JObject boost = this.inventory.Bag(player, ReservedDataID.BoostBag.Name).FirstOrDefault(b => (long)b["item_def"] == boostDef);
            DateTime now = DateTime.UtcNow;
            if (boost == null)
            {
                boost = this.inventory.Add(player, ReservedDataID.BoostBag.Name, boostDef, 1, new JObject { ["buff_end_time"] = now });
            }
            DateTime end = (DateTime)boost["buff_end_time"] > now ? (DateTime)boost["buff_end_time"] : now;
            boost["last_used"] = now;
            boost["is_buff"] = true;
            boost["buff_end_time"] = end.AddSeconds(Math.Max(1, used) * ((long?)row?[duration] ?? 0));
            changed.Add((ReservedDataID.BoostBag.Name, boost));
            return changed;
        }

        /// <summary>The player's stamina as the client reads it (StaminaResponse).</summary>
        private static JObject Stamina(Player player) =>
            (JObject)player.Documents.GetOrAdd("stamina", _ => new JObject { ["stamina"] = 0L, ["next_regen_time"] = DateTime.UtcNow });
    }
}
