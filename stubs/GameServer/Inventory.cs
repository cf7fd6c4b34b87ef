// Stands in for the game's inventory store on its servers: each player's bags (named by the reserved bag names of
// 002_GameShared/src/ReservedDataID.cs, e.g. buildingFixed, wallet, army) holding items in the form the client reads
// (GameShared.InventoryItem), item ids issued here. Answers are the client's InventoryResponse:
// {"owners":{"<player id>":{"<bag>":[items]}}}, holding the bags asked for or the items a call changed.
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
        };

        private long lastItemId;

        /// <summary>A new player's items: the level-1 castle.</summary>
        public void Start(Player player)
        {
            this.Add(player, "buildingFixed", "bldg_Castle", 1, new JObject { ["level"] = 1 });
        }

        /// <summary>Puts a new item (a new id) in the player's bag; <paramref name="fields"/> sets its other fields.</summary>
        public JObject Add(Player player, string bag, string itemDef, long quantity, JObject fields = null)
        {
            var item = new JObject
            {
                ["id"] = System.Threading.Interlocked.Increment(ref this.lastItemId),
                ["item_def"] = DataID.GetOrCreate(itemDef).ID,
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

        /// <summary>An answer holding the whole of each named bag.</summary>
        public JObject Answer(Player player, params string[] bags)
        {
            lock (player.Lock)
            {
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
    }
}
