/*
 * Metadata that maps player Guids, taken from JSON object keys, to each player's name, rating,
 * level and villain. Its parameterless constructor lets it serve as a MetadataType for
 * FeedResult<MetadataType>.
 */
namespace Turbine.Mgp.Feeds
{
    using System;
    using System.Collections.Generic;

    using Newtonsoft.Json;

    [JsonDictionary]
    public class PlayerMetadata : Dictionary<Guid, PlayerMetadata.PlayerData>
    {
        public class PlayerData
        {
            [JsonProperty("name")]
            public string Name { get; private set; }

            [JsonProperty("elo_rating")]
            public int Rating { get; private set; }

            [JsonProperty("player_level")]
            public int Level { get; private set; }

            [JsonProperty("villain")]
            public string Villain { get; private set; }
        }
    }
}
