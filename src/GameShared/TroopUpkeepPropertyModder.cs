/*
 * Turns each troop's upkeep row into one property modifier on the main upkeep property of its
 * combat class. The row supplies a combat class and an upkeep amount, and UpkeepTable maps the
 * class to the property ID.
 */
using System.Collections.Generic;
using GameShared.Combat;
using Newtonsoft.Json;


namespace GameShared
{
    [JsonObject(MemberSerialization.OptIn)]
    [ExcludeFromDataIDRemovalValidation]
    public class TroopUpkeepPropertyModderTable : StaticDataObjectTable<TroopUpkeepPropertyModder>
    {
    }
    
    [WorksheetExtraHeaders(new[] { TroopUpkeepPropertyModder.COMBAT_CLASS, TroopUpkeepPropertyModder.UPKEEP })]
    public class TroopUpkeepPropertyModder : StaticDataObject
    {
        private const string COMBAT_CLASS = "Combat Class";
        private const string UPKEEP = "Upkeep";
        
        public TroopUpkeepPropertyModder() : base()
        {
            PropMods = new List<PropertyModderEntry>();
        }

        [JsonProperty]
        public List<PropertyModderEntry> PropMods { get; set; }

        public override void ReadFromExcelWorksheet(WorksheetReader reader, ErrorCollector ec)
        {
            // Base fields are read first, then the two extra columns.
            base.ReadFromExcelWorksheet(reader, ec);
            
            CombatClass combatClass = reader.GetEnum<CombatClass>(COMBAT_CLASS);
            // 0 is passed as the fallback when the upkeep value is read.
            double upkeep = reader.GetDouble(UPKEEP, 0.0f);

                
            // UpkeepTable must already be available from StaticDataProvider and hold this class,
            // or the lookup throws.
            UpkeepTable upkeepTable = StaticDataProvider.Get<UpkeepTable>();
            DataID upkeepMainPropID = upkeepTable.GetMainUpkeepPropForClass(combatClass);
            
            // Replaces the list, so each read leaves exactly one entry.
            PropMods = new List<PropertyModderEntry>()
            {
                new PropertyModderEntry(upkeepMainPropID, upkeep)
            };
        }
    }
}
