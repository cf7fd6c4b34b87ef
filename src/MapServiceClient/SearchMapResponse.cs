/*
 * Holds one map area search result with nodes split by kind into separate lists; Newtonsoft reads
 * it through SearchMapResponseConverter, not default member binding.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using GameShared;
using GameShared.Map;


namespace MapServiceClient
{
    // Serializable response 
    [JsonConverter(typeof(SearchMapResponseConverter))]
    public class SearchMapResponse
    {
        public MetadataSet metadata;
        /// <summary>
        /// Internal setters let code outside this assembly read the lists but not replace them.
        /// </summary>
        public IList<PlayerKeepNode> PlayerNodes { get; internal set; }
        public IList<PlayerCampNode> PlayerCamps { get; internal set; }
        public IList<MonsterCampNode> MonsterCamps { get; internal set; }
        public IList<SeatOfPowerNode> SeatsOfPower { get; internal set; }
        public IList<ResourceNode> ResourceNodes { get; internal set; }
        public IList<UnknownNode> UnknownNodes { get; internal set; }
    }
}
