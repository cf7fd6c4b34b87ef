/*
 * Parses numeric range grids into a two-level map. The outer key is the integer in each row's
 * first cell, and the inner key is the integer in each column header. Every worksheet given feeds
 * one Ranges map, so depths must be unique across sheets. GetIDs wraps each outer integer key in a
 * DataID, and Verify checks nothing.
 */
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;


namespace GameShared
{
    [JsonObject(MemberSerialization.OptIn)]
    public class RangesTable : IWorksheetImporter, ISimpleStaticDataTable
    {
        [JsonProperty]
        public Dictionary<int, Dictionary<int, float>> Ranges { get; set; }
        
        public RangesTable() : base()
        {
            Ranges = new Dictionary<int, Dictionary<int, float>>();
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

                // An empty worksheet aborts the import with an exception.
                if (rowCount < 1)
                {
                    throw new System.Exception(string.Format("Error: No rows in worksheet: {0}", name));
                }
                
                const int COLUMN_DATA_START = 1; // Excel Column B
                
                // go through all rows
                for (int r = 1; r < rowCount; ++r)
                {
                    // Rows start at index 1 and need a depth in column A. A row with a blank first
                    // cell is skipped.
                    if (data[r,0] == null)
                    {
                        continue;
                    }
                    
                    int depth = int.Parse(data[r,0]);
                    
                    Dictionary<int, float> ranges = new Dictionary<int, float>();
                    
                    // then go through all columns
                    for (int c = COLUMN_DATA_START; c < colCount; c++)
                    {
                        if (data[0, c] == null)
                        {
                            continue;
                        }
                        
                        // Example: headers 1 and 2 over the row 3, 0.5, 0.75 give Ranges[3] = {1:
                        // 0.5, 2: 0.75}. Keys parse as integers and values with the invariant
                        // culture, and a repeated header makes Add throw.
                        ranges.Add(int.Parse(data[0, c]), float.Parse(data[r, c], CultureInfo.InvariantCulture));
                    }
                    
                    Ranges.Add(depth, ranges);
                }
            }
        }

        public void Verify(ErrorCollector ec)
        {
        }
        
        public IEnumerable<DataID> GetIDs()
        {
            IList<DataID> ids = new List<DataID>();
            
            foreach (KeyValuePair<int, Dictionary<int, float>> kvp in Ranges)
            {
                ids.Add(DataID.GetOrCreate(kvp.Key));
            }
            
            return ids;
        }
    }
}
