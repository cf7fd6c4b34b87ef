/*
 * Builds, from spreadsheet grids, a lookup of float modifiers per CombatClass for each data ID.
 * ImportWorksheets reads every worksheet it is given as a matrix: the first row names combat
 * classes and the first column names IDs. All sheets fill one Modifiers map. GetIDs turns the
 * stored numeric keys back into DataID objects through DataIDService. Verify adds no checks.
 */
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;

using GameShared.Combat;


namespace GameShared
{
    [JsonObject(MemberSerialization.OptIn)]
    public class DamageModifiersTable : IWorksheetImporter, ISimpleStaticDataTable
    {
        /// <summary>
        /// The outer key is the numeric ID of a row's DataID. The inner map holds one multiplier
        /// per column header.
        /// </summary>
        [JsonProperty]
        public Dictionary<long, Dictionary<CombatClass, float>> Modifiers { get; set; }
        
        public DamageModifiersTable() : base()
        {
            Modifiers = new Dictionary<long, Dictionary<CombatClass, float>>();
        }

        public void ImportWorksheets(IWorksheetImportManager importManager,
							  Dictionary<string, string[,]> i_worksheets,
							  ErrorCollector ec)
        {
            //read all worksheets

            foreach (KeyValuePair<string, string[,]> i_pair in i_worksheets)
            {
                string name = i_pair.Key;
                string[,] data = i_pair.Value;

                int rowCount = data.GetLength(0);
                int colCount = data.GetLength(1);

                if (rowCount < 1)
                {
                    // An empty worksheet aborts the whole import instead of being reported to ec.
                    throw new System.Exception(string.Format("Error: No rows in worksheet: {0}", name));
                }
                
                const int COLUMN_DATA_START = 1; // Excel Column B
                
                // go through all rows
                for (int r = 2; r < rowCount; ++r)
                {
                    // Data rows begin at index 2, so the grid's first two rows are never read as
                    // entries. A row whose column B cell is null is skipped entirely.
                    if (data[r,1] == null)
                    {
                        continue;
                    }
                    
                    // The ID comes from column A, trimmed. A repeated ID, in this sheet or
                    // another, makes Modifiers.Add throw.
                    DataID id = DataID.GetOrCreate(data[r,0].Trim());
                    
                    Dictionary<CombatClass, float> classModifiers = new Dictionary<CombatClass, float>();
                    
                    // then go through all columns
                    for (int c = COLUMN_DATA_START; c < colCount; c++)
                    {
                        if (data[0, c] == null)
                        {
                            continue;
                        }
                        
                        // Each header is matched to a CombatClass name ignoring case, and a name
                        // that matches none makes Enum.Parse throw.
                        CombatClass combatClass = (CombatClass)System.Enum.Parse(typeof(CombatClass), data[0, c].Trim(), true);
                        // Values parse with the invariant culture, so a cell reading 1.25 gives
                        // 1.25 on any locale. Two headers naming the same class make the inner Add
                        // throw.
                        classModifiers.Add(combatClass, float.Parse(data[r, c], CultureInfo.InvariantCulture));
                    }
                    
                    Modifiers.Add(id, classModifiers);
                }
            }
        }

        public void Verify(ErrorCollector ec)
        {
        }
        
        public IEnumerable<DataID> GetIDs()
        {
            IList<DataID> ids = new List<DataID>();
            
            foreach (KeyValuePair<long, Dictionary<CombatClass, float>> kvp in Modifiers)
            {
                ids.Add(DataIDService.Current.GetDataIDByID(kvp.Key));
            }
            
            return ids;
        }
    }
}
