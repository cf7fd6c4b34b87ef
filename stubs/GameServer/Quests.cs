// Stands in for the game's quest and daily reward services ("quest", "daily-reward"). Quests: the player's quests are
// the enabled QuestTable rows not yet claimed whose prerequisites are claimed, each with the progress the player
// reported ("I did it"), or the level of the building it names, and its StatGoal as the goal; a claim of a quest that
// reached its goal gives its Reward's items (see Inventory.Rewards) and answers them with the player's quests after
// the claim. Daily rewards: the days are the RewardTable rows named reward_Daily_<n>; the player's day and the time
// of its next claim are stored, a claim gives that day's items, moves to the next day (back to the first after the
// last) and waits until the next UTC day.
using System;
using System.Collections.Generic;
using System.Linq;
using GameShared;
using Newtonsoft.Json.Linq;

namespace StandIns
{
    internal sealed class Quests
    {
        private readonly Inventory inventory;

        public Quests(Inventory inventory)
        {
            this.inventory = inventory;
        }

        public Reply Serve(Player player, string service, string method, string path, JToken json)
        {
            string[] parts = path.Split('/');
            lock (player.Lock)
            {
                // quest: v1/quests/{player}[/claim/{quest}|/ididit/{quest}]
                if (service == "quest" && parts.Length >= 3 && parts[1] == "quests" && parts[2] == player.Id.ToString())
                {
                    JObject progress = (JObject)player.Documents.GetOrAdd("quest:progress", _ => new JObject());
                    if (method == "GET" && parts.Length == 3)
                    {
                        return Reply.Json(new JObject { ["version"] = 0, ["quests"] = this.Open(player, progress) });
                    }
                    JObject quest = parts.Length == 5 ? this.Open(player, progress).Cast<JObject>().FirstOrDefault(q => (string)q["def"] == parts[4]) : null;
                    if (quest == null)
                    {
                        return Reply.Problem(404, "Not Found", $"The player has no quest {(parts.Length == 5 ? parts[4] : "")}.", "ERROR_QUEST_NOT_FOUND");
                    }
                    if (method == "PUT" && parts[3] == "ididit")
                    {
                        quest["current"] = progress[parts[4]] = (long)json["current"];
                        return Reply.Json(quest);
                    }
                    if (method == "POST" && parts[3] == "claim" && (long)quest["current"] >= (long)quest["goal"])
                    {
                        progress[parts[4]] = "claimed";
                        JToken reward = Inventory.Row("QuestTable", long.Parse(parts[4]))?["Reward"];
                        var rewards = reward == null ? new List<(long, long)>() : Inventory.Rewards(DataID.GetOrCreate((string)reward["Name"]).ID);
                        this.inventory.Give(player, rewards);
                        return Reply.Json(new JObject { ["version"] = 0, ["quests"] = this.Open(player, progress), ["rewards"] = Inventory.Listing(rewards) });
                    }
                    return Reply.Problem(409, "Conflict", "The quest has not reached its goal.", "ERROR_QUEST_NOT_COMPLETE");
                }

                // daily-reward: v1/player/{player}/consecutive
                if (service == "daily-reward" && parts.Length == 4 && parts[1] == "player" && parts[2] == player.Id.ToString() && parts[3] == "consecutive")
                {
                    JObject day = (JObject)player.Documents.GetOrAdd("daily-reward:consecutive", _ => new JObject { ["pos"] = 1, ["claim_cooldown"] = DateTime.UtcNow });
                    List<List<(long Def, long Quantity)>> days = Inventory.RowNames("RewardTable").Where(n => n.StartsWith("reward_Daily_", StringComparison.OrdinalIgnoreCase))
                        .Select(n => Inventory.Rewards(DataID.GetOrCreate(n).ID)).ToList();
                    bool claimable = (DateTime)day["claim_cooldown"] <= DateTime.UtcNow && days.Count > 0;
                    if (method == "GET")
                    {
                        return Reply.Json(new JObject
                        {
                            ["claim_cooldown"] = day["claim_cooldown"],
                            ["claim_expiry"] = ((DateTime)day["claim_cooldown"]).AddDays(1),
                            ["claimable"] = claimable,
                            ["pos"] = day["pos"],
                            ["rewards"] = new JArray(days.Select(Inventory.Listing)),
                        });
                    }
                    if (method == "POST" && claimable && (int?)json?["pos"] == (int)day["pos"])
                    {
                        var rewards = days[(int)day["pos"] - 1];
                        this.inventory.Give(player, rewards);
                        day["pos"] = (int)day["pos"] % days.Count + 1;
                        day["claim_cooldown"] = DateTime.UtcNow.Date.AddDays(1);
                        return Reply.Json(new JObject { ["claim_cooldown"] = day["claim_cooldown"], ["rewards"] = Inventory.Listing(rewards) });
                    }
                    if (method == "POST")
                    {
                        return Reply.Problem(409, "Conflict", "That day's reward can't be claimed now.", "ERROR_NOT_CLAIMABLE");
                    }
                }
            }
            return null;
        }

        /// <summary>The player's open quests as the client reads them: {"def", "current", "goal"}. A quest whose
        /// GoToTarget is a building the player has counts, until progress is reported, the highest level of those
        /// buildings, as the client shows it (QuestModelEntry.UpdateQuestValues).</summary>
        private JArray Open(Player player, JObject progress)
        {
            var quests = new JArray();
            this.inventory.Settle(player);
            foreach (string name in Inventory.RowNames("QuestTable"))
            {
                JObject row = Inventory.Row("QuestTable", DataID.GetOrCreate(name).ID);
                string def = DataID.GetOrCreate(name).ID.ToString();
                bool open = ((bool?)row["Enabled"] ?? true) && (string)progress[def] != "claimed"
                    && ((row["PrerequisiteQuests"] as JArray) ?? new JArray()).All(p => (string)progress[DataID.GetOrCreate((string)p["Name"]).ID.ToString()] == "claimed");
                if (open)
                {
                    long goal, target = DataID.GetOrCreate((string)row["GoToTarget"]?["Name"] ?? "").ID;
                    long level = player.Bags.Values.SelectMany(b => b).Where(i => (long)i["item_def"] == target).Select(i => (long?)i["level"] ?? 0).DefaultIfEmpty(0).Max();
                    quests.Add(new JObject
                    {
                        ["def"] = DataID.GetOrCreate(name).ID,
                        ["current"] = progress[def] ?? level,
                        ["goal"] = long.TryParse((string)row["StatGoal"], out goal) ? goal : 1,
                    });
                }
            }
            return quests;
        }
    }
}
