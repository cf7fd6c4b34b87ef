/*
 * Pairs a troop's DataID with a count, filled from the Troop Key and Quantity columns and
 * serialized only through its marked properties.
 */
namespace GameShared.Combat {
    using Newtonsoft.Json;

    [JsonObject( MemberSerialization.OptIn )]
    public class TroopQuantity
    {
        [JsonProperty]
        [WorksheetField( "Troop Key", false )]
        public DataID TroopID { get; private set; }

        [JsonProperty]
        [WorksheetField( "Quantity", false )]
        public int Quantity { get; private set; }
    }
}
