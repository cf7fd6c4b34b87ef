/*
 * Defines the request and response shapes for quest details. QuestDetailsRequest holds a player id
 * and a quest DataID and turns them into the request path. It has no JsonProperty members under
 * opt-in serialization, so its values travel only through Path. On the response side, the rewards
 * object and both of its lists start out empty, so missing JSON keys leave empty collections
 * rather than nulls.
 */
using GameShared;
using ServiceClients.Shared;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace QuestServiceClient
{
    [JsonObject(MemberSerialization.OptIn)]
    public class QuestDetailsRequest
    {
        public Guid PlayerID { get; protected set; }
        public DataID QuestDID { get; protected set; }
        public QuestDetailsRequest(Guid playerID, DataID questDID)
        {
            PlayerID = playerID;
            QuestDID = questDID;
        }
        /// <summary>
        /// Uses QuestDID.ID rather than the whole DataID, so the path has the form
        /// v1/quests/{player guid}/quest/{ID}.
        /// </summary>
        public string Path => $"v1/quests/{PlayerID}/quest/{QuestDID.ID}";
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class QuestDetailsResponse
    {
        [JsonProperty("def")]
        public DataID QuestDID { get; set; }
        /// <summary>
        /// Starts as an empty object, so when "rewards" is absent the Items and XP lists can still
        /// be read without a null check.
        /// </summary>
        [JsonProperty("rewards")]
        public QuestRewardObject Rewards { get;set;} = new QuestRewardObject();
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class QuestRewardObject
    {
        [JsonProperty("items")]
        public List<ServiceClients.Shared.Item> Items { get; set; } = new List<ServiceClients.Shared.Item>();
        [JsonProperty("xp")]
        public List<Experience> XP { get; set; } = new List<Experience>();
    }

}
