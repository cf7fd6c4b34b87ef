/*
 * JSON models for player tag lookups. GetTagResponse maps player ids to PlayerTagInfo entries.
 * PlayerTagInfo holds a player's current tag, pending tag and retag token count as properties
 * written through SetProperty. Copy lets an existing instance take over one player's values from a
 * response.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using Turbine.ComponentModel;

namespace AllegianceServiceClient
{
    [JsonObject(MemberSerialization.OptIn)]
    public class GetTagResponse
    {
        [JsonProperty("players")]
        public Dictionary<Guid, PlayerTagInfo> players;
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class PlayerTagInfo : NotificationObject
    {
        private string _tag;
        /// <summary>
        /// A bare JsonProperty uses the member name, so the JSON keys are tag, pending_tag and
        /// retag_tokens.
        /// </summary>
        [JsonProperty]
        public string tag
        {
            get
            {
                return _tag;
            }
            set
            {
                SetProperty(ref _tag, value, "tag");
            }
        }

        private string _pending_tag;
        [JsonProperty]
        public string pending_tag
        {
            get
            {
                return _pending_tag;
            }
            set
            {
                SetProperty(ref _pending_tag, value, "pending_tag");
            }
        }

        private int _retag_tokens;
        [JsonProperty]
        public int retag_tokens
        {
            get
            {
                return _retag_tokens;
            }
            set
            {
                SetProperty(ref _retag_tokens, value, "retag_tokens");
            }
        }

		public PlayerTagInfo() { }
		public PlayerTagInfo(Guid playerId, GetTagResponse response)
		{
			Copy(playerId, response);
		}
		/// <summary>
		/// Throws KeyNotFoundException if playerId is missing from response.players. Each value
		/// goes through its property setter rather than the backing field.
		/// </summary>
		public void Copy(Guid playerId, GetTagResponse response)
		{
			tag = response.players[playerId].tag;
			pending_tag = response.players[playerId].pending_tag;
			retag_tokens = response.players[playerId].retag_tokens;
		}
	}
}
