/*
 * JSON models for an allegiance player lookup, where GetPlayerResponse maps player ids to
 * AllegiancePlayerInfo records and carries a metadata set alongside.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using GameShared.Map;

namespace AllegianceServiceClient
{
    [JsonObject(MemberSerialization.OptIn)]
    public class AllegiancePlayerInfo
    {
        [JsonProperty("followers")]
        public int Followers;

        [JsonProperty("height")]
        public int Height;

        [JsonProperty("liege_id")]
        public Guid LiegeID;

        [JsonProperty("private_slots")]
        public int PrivateSlots;

        [JsonProperty("public_slots")]
        public int PublicSlots;

        [JsonProperty("slots")]
        public int Slots;

        [JsonProperty("tag")]
        public string Tag;
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class GetPlayerResponse
    {
        /// <summary>
        /// Keys are player Guids; Json.NET parses each JSON object key string into a Guid when
        /// reading.
        /// </summary>
        [JsonProperty("players")]
        public Dictionary<Guid, AllegiancePlayerInfo> players;

		[JsonProperty("metadata")]
		public MetadataSet metadata;
    }
}
