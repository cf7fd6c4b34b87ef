// Stands in for the game's inventory store on its servers: each player's bags (named by the reserved bag names of
// src/GameShared/ReservedDataID.cs, e.g. buildingFixed, wallet, army) holding items in the form the client reads
// (GameShared.InventoryItem), item ids issued here. Answers are the client's InventoryResponse:
// {"owners":{"<player id>":{"<bag>":[items]}}}, holding the bags asked for or the items a call changed. Also what the
// job families share: stacks of one item def per bag (currencies, troops, items), what a request says was paid, the
// timers of items in progress (their length from the static data row the job reads, or zero) and, before any bag
// is answered, the timers that ran out finished (a building or research one level up, its builder free again,
// healed troops back in the army).
using System;
using System.Collections.Generic;
using System.Linq;
using GameShared;
using Newtonsoft.Json.Linq;

namespace StandIns
{
    internal sealed class Inventory
    {
        /// <summary>The bags each inventory GET answers with (InventoryMaintainers), by service and path end.</summary>
        public static readonly Dictionary<string, string[]> BagsByGet = new Dictionary<string, string[]>
        {
            ["troop troops"] = new[] { "army", "trap", "wounded" },
            ["boost"] = new[] { "boosts" },
            ["building buildings"] = new[] { "buildingFixed", "buildingExternal", "builder" },
            ["item currencies"] = new[] { "wallet" },
            ["item items"] = new[] { "item" },
            ["crafting materials"] = new[] { "equipment", "material" },
            ["research"] = new[] { "research" },
            ["crafting paperdoll"] = new[] { "paperdoll" },
        };

        public const string Gold = "curr_gold";
        private static readonly string[] Currencies = { "curr_food", "curr_wood", "curr_iron", "curr_stone", Gold };

        private long lastItemId;

        /// <summary>A new player's items: the level-1 castle, the permanent builder, some of each currency, and a few
        /// troops in the army and wounded (no city call makes wounded troops, and healing needs some).</summary>
        public void Start(Player player)
        {
            this.Add(player, "buildingFixed", "bldg_Castle", 1, new JObject { ["level"] = 1 });
            this.Add(player, "builder", "builder_Permanent", 1);
            foreach (string currency in Currencies)
            {
                this.Add(player, "wallet", currency, 5000);
            }
            this.Add(player, "army", "troop_Spearmen", 200);
            this.Add(player, "wounded", "troop_Spearmen", 40);
        }

        /// <summary>Puts a new item (a new id) in the player's bag; <paramref name="fields"/> sets its other fields.</summary>
        public JObject Add(Player player, string bag, string itemDef, long quantity, JObject fields = null) =>
            this.Add(player, bag, DataID.GetOrCreate(itemDef).ID, quantity, fields);

        public JObject Add(Player player, string bag, long itemDef, long quantity, JObject fields = null)
        {
            var item = new JObject
            {
                ["id"] = System.Threading.Interlocked.Increment(ref this.lastItemId),
                ["item_def"] = itemDef,
                ["quantity"] = quantity,
            };
            if (fields != null)
            {
                item.Merge(fields);
            }
            lock (player.Lock)
            {
                this.Bag(player, bag).Add(item);
            }
            return item;
        }

        /// <summary>The items of the player's bag (kept: change them under the player's lock).</summary>
        public List<JObject> Bag(Player player, string bag)
        {
            lock (player.Lock)
            {
                List<JObject> items;
                if (!player.Bags.TryGetValue(bag, out items))
                {
                    player.Bags[bag] = items = new List<JObject>();
                }
                return items;
            }
        }

        /// <summary>The player's item with the id, and its bag; null when there is none.</summary>
        public JObject Find(Player player, long id, out string bag)
        {
            lock (player.Lock)
            {
                foreach (KeyValuePair<string, List<JObject>> pair in player.Bags)
                {
                    JObject item = pair.Value.FirstOrDefault(i => (long)i["id"] == id);
                    if (item != null)
                    {
                        bag = pair.Key;
                        return item;
                    }
                }
            }
            bag = null;
            return null;
        }

        /// <summary>Takes the item out of its bag: the answer lists it deleted.</summary>
        public JObject Remove(Player player, string bag, JObject item)
        {
            lock (player.Lock)
            {
                this.Bag(player, bag).Remove(item);
                var deleted = (JObject)item.DeepClone();
                deleted["is_deleted"] = true;
                return deleted;
            }
        }

        /// <summary>An answer holding the whole of each named bag (the timers that ran out finished first).</summary>
        public JObject Answer(Player player, params string[] bags)
        {
            lock (player.Lock)
            {
                this.Settle(player);
                return this.Answer(player, bags.SelectMany(b => this.Bag(player, b).Select(i => (b, i))));
            }
        }

        /// <summary>An answer holding the changed items, each in its bag.</summary>
        public JObject Answer(Player player, IEnumerable<(string Bag, JObject Item)> changed)
        {
            var bags = new JObject();
            lock (player.Lock)
            {
                foreach ((string bag, JObject item) in changed)
                {
                    var items = (JArray)bags[bag] ?? (JArray)(bags[bag] = new JArray());
                    items.Add(item.DeepClone());
                }
            }
            return new JObject { ["owners"] = new JObject { [player.Id.ToString()] = bags } };
        }

        /// <summary>Adds <paramref name="delta"/> to the bag's stack of the item def (made when missing, taken out at
        /// zero): the changed item.</summary>
        public (string Bag, JObject Item) Stack(Player player, string bag, long itemDef, long delta)
        {
            lock (player.Lock)
            {
                JObject item = this.Bag(player, bag).FirstOrDefault(i => (long)i["item_def"] == itemDef);
                if (item == null)
                {
                    return (bag, this.Add(player, bag, itemDef, delta));
                }
                item["quantity"] = (long)item["quantity"] + delta;
                return (bag, (long)item["quantity"] == 0 ? this.Remove(player, bag, item) : item);
            }
        }

        /// <summary>Takes from the wallet what the request says was paid: a "paid" map of currency ids to amounts,
        /// and gold in "gold_amount".</summary>
        public IEnumerable<(string Bag, JObject Item)> Pay(Player player, JToken request)
        {
            var changed = new List<(string, JObject)>();
            foreach (JProperty paid in (request?["paid"] as JObject)?.Properties() ?? Enumerable.Empty<JProperty>())
            {
                changed.Add(this.Stack(player, "wallet", long.Parse(paid.Name), -(long)paid.Value));
            }
            long gold = (long?)request?["gold_amount"] ?? 0;
            if (gold != 0)
            {
                changed.Add(this.Stack(player, "wallet", DataID.GetOrCreate(Gold).ID, -gold));
            }
            return changed;
        }

        /// <summary>Puts each (item def, quantity) in the bag its ItemTable row names (DefaultBag, "item" without one).</summary>
        public IEnumerable<(string Bag, JObject Item)> Give(Player player, IEnumerable<(long Def, long Quantity)> items) =>
            items.Select(i => this.Stack(player, (string)Row("ItemTable", i.Def)?["DefaultBag"]?["Name"] ?? "item", i.Def, i.Quantity)).ToList();

        /// <summary>The items a RewardTable row gives: the first entry of each slot of its treasure table, at its least
        /// amount.</summary>
        public static List<(long Def, long Quantity)> Rewards(long reward)
        {
            string treasure = (string)Row("RewardTable", reward)?["TreasureTable"]?["Name"];
            JObject table = treasure == null ? null : Row("TreasureTableTable", DataID.GetOrCreate(treasure).ID);
            return ((table?["Slots"] as JArray) ?? new JArray()).Select(slot => slot["entries"]?.FirstOrDefault()).Where(e => e?["item"] != null)
                .Select(e => (DataID.GetOrCreate((string)e["item"]["Name"]).ID, (long?)e["amount_min"] ?? 1)).ToList();
        }

        /// <summary>Rewards as the client's reward listing reads them: {"items":[{"def","quantity"}],"xp":[]}.</summary>
        public static JObject Listing(IEnumerable<(long Def, long Quantity)> items) => new JObject
        {
            ["items"] = new JArray(items.Select(i => new JObject { ["def"] = i.Def, ["quantity"] = i.Quantity })),
            ["xp"] = new JArray(),
        };

        /// <summary>Sets the item's timer running from now for the given seconds.</summary>
        public static void Time(JObject item, long seconds, long producer = 0)
        {
            DateTime now = DateTime.UtcNow;
            item["in_progress"] = new JObject { ["producer_id"] = producer, ["start_time"] = now, ["finish_time"] = now.AddSeconds(seconds) };
        }

        /// <summary>Uses speed-up items on the item's timer: each takes its row's SpeedupAmount seconds off.</summary>
        public IEnumerable<(string Bag, JObject Item)> SpeedUp(Player player, string bag, JObject target, long speedupDef, long amount)
        {
            var changed = new List<(string, JObject)> { this.Stack(player, "item", speedupDef, -amount) };
            JObject timer = target["in_progress"] as JObject;
            if (timer != null)
            {
                long seconds = amount * ((long?)Row("ItemTable", speedupDef)?["SpeedupAmount"] ?? 0);
                timer["finish_time"] = ((DateTime)timer["finish_time"]).AddSeconds(-seconds);
            }
            changed.Add((bag, target));
            return changed;
        }

        /// <summary>Finishes the timers that ran out: a building or a research one level up (the building's builder
        /// free again), healed troops back in the army.</summary>
        public void Settle(Player player)
        {
            lock (player.Lock)
            {
                foreach (string bag in new[] { "buildingFixed", "buildingExternal", "research", "healing" })
                {
                    foreach (JObject item in this.Bag(player, bag).ToList())
                    {
                        if (item["in_progress"] is JObject timer && (DateTime)timer["finish_time"] <= DateTime.UtcNow)
                        {
                            this.Finish(player, bag, item);
                        }
                    }
                }
            }
        }

        /// <summary>Finishes the item's timer now: the items it changed.</summary>
        public IEnumerable<(string Bag, JObject Item)> Finish(Player player, string bag, JObject item)
        {
            var changed = new List<(string, JObject)>();
            lock (player.Lock)
            {
                item.Remove("in_progress");
                if (bag == "healing")
                {
                    changed.Add((bag, this.Remove(player, bag, item)));
                    changed.Add(this.Stack(player, "army", (long)item["item_def"], (long)item["quantity"]));
                    return changed;
                }
                item["level"] = ((int?)item["level"] ?? 0) + 1;
                item["last_used"] = DateTime.UtcNow;
                changed.Add((bag, item));
                foreach (JObject builder in this.Bag(player, "builder").Where(b => (long?)b["producing_id"] == (long)item["id"]))
                {
                    builder["producing_id"] = 0;
                    changed.Add(("builder", builder));
                }
            }
            return changed;
        }

        /// <summary>The row of a static data table (its data file Data/StaticData/&lt;table&gt;.json, rows by data name)
        /// whose data id is <paramref name="id"/>; null when there is none.</summary>
        public static JObject Row(string table, long id) =>
            Table(table).Properties().Where(r => DataID.GetOrCreate(r.Name).ID == id).Select(r => (JObject)r.Value).FirstOrDefault();

        /// <summary>The row names of a static data table's data file, in its order.</summary>
        public static IEnumerable<string> RowNames(string table) => Table(table).Properties().Select(r => r.Name).ToList();

        /// <summary>The value at <paramref name="level"/> (from 1) of the progression a row's field names (the
        /// ProgressionTable data file, as the client reads it); 0 when there is none.</summary>
        public static long Progression(JToken field, long level)
        {
            JArray entries = Table("ProgressionTable")["Progressions"]?[DataID.GetOrCreate((string)field?["Name"] ?? "").ID.ToString()]?["Entries"] as JArray;
            return entries == null || entries.Count == 0 ? 0 : (long)entries[(int)Math.Clamp(level - 1, 0, entries.Count - 1)];
        }

        private static JObject Table(string table) => Tables.GetOrAdd(table, t =>
        {
            string path = System.IO.Path.Combine(AppContext.BaseDirectory, "Data", "StaticData", t + ".json");
            return System.IO.File.Exists(path) ? JObject.Parse(System.IO.File.ReadAllText(path)) : new JObject();
        });

        private static readonly System.Collections.Concurrent.ConcurrentDictionary<string, JObject> Tables = new System.Collections.Concurrent.ConcurrentDictionary<string, JObject>();
    }
}
