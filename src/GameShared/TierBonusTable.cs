/*
 * Loads tier bonus grids as a map from tier number to a map from integer column key to float
 * bonus. Row 0 holds the integer keys, column A holds the tiers, and the cells between hold the
 * values. Every supplied worksheet feeds one TierBonus map. GetIDs turns each tier into a DataID
 * through DataID.GetOrCreate, and Verify adds no checks.
 */
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;


namespace GameShared
{
    [JsonObject(MemberSerialization.OptIn)]
    public class TierBonusTable : IWorksheetImporter, ISimpleStaticDataTable
    {
        [JsonProperty]
        public Dictionary<int, Dictionary<int, float>> TierBonus { get; set; }
        
        public TierBonusTable() : base()
        {
            TierBonus = new Dictionary<int, Dictionary<int, float>>();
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
                    // Throwing here also stops every remaining worksheet.
                    throw new System.Exception(string.Format("Error: No rows in worksheet: {0}", name));
                }
                
                const int COLUMN_DATA_START = 1; // Excel Column B
                
                // go through all rows
                for (int r = 1; r < rowCount; ++r)
                {
                    if (data[r,0] == null)
                    {
                        continue;
                    }
                    
                    // Tier text that is not an integer makes int.Parse throw.
                    int tier = int.Parse(data[r,0]);
                    
                    Dictionary<int, float> bonuses = new Dictionary<int, float>();
                    
                    // then go through all columns
                    for (int c = COLUMN_DATA_START; c < colCount; c++)
                    {
                        if (data[0, c] == null)
                        {
                            continue;
                        }
                        
                        // Example: header cells 10 and 20 over the row 2, 1.1, 1.3 store
                        // TierBonus[2] as {10: 1.1, 20: 1.3}. A blank header column is skipped,
                        // and a key seen twice throws on Add.
                        bonuses.Add(int.Parse(data[0, c]), float.Parse(data[r, c], CultureInfo.InvariantCulture));
                    }
                    
                    // Tiers must be unique across all worksheets, or Add throws.
                    TierBonus.Add(tier, bonuses);
                }
            }
        }

        public void Verify(ErrorCollector ec)
        {
        }
        
        public IEnumerable<DataID> GetIDs()
        {
            IList<DataID> ids = new List<DataID>();
            
            foreach (KeyValuePair<int, Dictionary<int, float>> kvp in TierBonus)
            {
                ids.Add(DataID.GetOrCreate(kvp.Key));
            }
            
            return ids;
        }
    }
}
