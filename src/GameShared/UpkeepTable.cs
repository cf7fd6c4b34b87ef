/*
 * Reads the Main sheet into one UpkeepEntries record, which maps each CombatClass to its main
 * upkeep property ID and its buff property ID. Every row is folded into the same record, stored
 * under the fixed TroopUpkeep ID. GetMainUpkeepPropForClass and GetUpkeepTableEntries both index
 * that one key. Verify checks each buff against the CalculationTable and each main property
 * against the PropertyTable, both fetched through StaticDataProvider.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

using GameShared;
using GameShared.Combat;


namespace GameShared
{
    [JsonObject(MemberSerialization.OptIn)]
    public class UpkeepTable : IWorksheetImporter, ISimpleStaticDataTable
    {
        private const string SHEET = "Main";
        
        private const string HEADER_COMBAT_CLASS = "Combat Class";
        public const string HEADER_MAINPROP = "Total Upkeep Per Hour Property";
        public const string HEADER_BUFFPROP = "Buff Property";
        
        private const string TROOP_UPKEEP = "TroopUpkeep";

        /// <summary>
        /// The only key ever added to Objects. Its numeric ID is used for both storage and lookup.
        /// </summary>
        private DataID troopUpkeepDID = new DataID("TroopUpkeep");
        
        [JsonProperty]
        public Dictionary<long, UpkeepEntries> Objects { get; set; }

        public UpkeepTable() : base()
        {
            Objects = new Dictionary<long, UpkeepEntries>();
        }

        public virtual void ImportWorksheets(IWorksheetImportManager importManager,
                                             Dictionary<string, string[,]> i_worksheets,
                                             ErrorCollector ec)
        {
            // The two public header names are shared with UpkeepEntry's WorksheetField attributes,
            // so the columns read here match the fields that Populate fills.
            HashSet<string> headerNames = new HashSet<string>
            {
                UpkeepTable.HEADER_COMBAT_CLASS,
                UpkeepTable.HEADER_MAINPROP,
                UpkeepTable.HEADER_BUFFPROP
            };
            
            WorksheetReader reader = WorksheetReader.Create(i_worksheets, UpkeepTable.SHEET, headerNames);

            UpkeepEntries upkeepEntries = new UpkeepEntries();
            
            upkeepEntries.DID = troopUpkeepDID;
            
            while (reader.Advance())
            {
                CombatClass combatClass;
                try
                {
                    // Class names match regardless of case. A row whose class fails to parse is
                    // reported and skipped, and no entry is made for it.
                    combatClass = (CombatClass)Enum.Parse(typeof(CombatClass),
                                                           reader.GetString(UpkeepTable.HEADER_COMBAT_CLASS,
                                                                            String.Empty), true);
                }
                catch (Exception e)
                {
                    ec.Add(string.Format("Unable to parse Combat Class: {0}", e.Message));
                    continue;
                }

                var upkeepEntry = new UpkeepEntry();
                // Fills Main and Buff from the row's columns named by their WorksheetField
                // attributes.
                WorksheetUtils.Populate(reader, upkeepEntry);
                
                // Two rows for the same class make Add throw, and that exception is not caught
                // here.
                upkeepEntries.PropertiesByClass.Add(combatClass, upkeepEntry);
            }
            
            // Added once per import, so importing into the same instance again throws on the
            // duplicate key.
            Objects.Add(upkeepEntries.DID.ID, upkeepEntries);
        }

        public DataID GetMainUpkeepPropForClass(CombatClass cc)
        {
            // Throws KeyNotFoundException before any import, or for a class with no row.
            UpkeepEntries troopUpkeepEntries = Objects[troopUpkeepDID];
            return troopUpkeepEntries.PropertiesByClass[cc].Main;
        }
        
        public UpkeepEntries GetUpkeepTableEntries()
        {
            return Objects[troopUpkeepDID];
        }

        public void Verify(ErrorCollector ec)
        {
            PropertyTable propertyTable = StaticDataProvider.Get<PropertyTable>();
            CalculationTable calculationTable = StaticDataProvider.Get<CalculationTable>();
            
            foreach (UpkeepEntries entries in Objects.Values)
            {
                foreach (UpkeepEntry entry in entries.PropertiesByClass.Values)
                {
                    // Both checks run for each entry, so one entry can report two errors.
                    if (!calculationTable.ContainsCalculation(entry.Buff))
                    {
                        ec.Add(String.Format("Buff property [{0}] not found in the Calculation Table", entry.Buff.Name));
                    }
                    
                    if (!propertyTable.Contains(entry.Main))
                    {
                        ec.Add(String.Format("Total property [{0}] not found in the Property Table", entry.Main.Name));
                    }
                }
            }
        }

        public IEnumerable<DataID> GetIDs()
        {
            IList<DataID> ids = new List<DataID>();
            
            foreach (KeyValuePair<long, UpkeepEntries> kvp in Objects)
            {
                ids.Add(DataIDService.Current.GetDataIDByID(kvp.Key));
            }
            
            return ids;
        }
    }
    
    /// <summary>
    /// Property IDs for one combat class: the total upkeep per hour property and the buff property.
    /// </summary>
    public class UpkeepEntry
    {
        [WorksheetField(UpkeepTable.HEADER_MAINPROP), JsonProperty]
        public DataID Main;
        
        [WorksheetField(UpkeepTable.HEADER_BUFFPROP), JsonProperty]
        public DataID Buff;
    }
    
    /// <summary>
    /// All per-class upkeep entries, held under one DataID.
    /// </summary>
    public class UpkeepEntries
    {
        [JsonProperty]
        public DataID DID;
        
        [JsonProperty]
        public Dictionary<CombatClass, UpkeepEntry> PropertiesByClass;
        
        public UpkeepEntries()
        {
            PropertiesByClass = new Dictionary<CombatClass, UpkeepEntry>();
        }
    }
}
