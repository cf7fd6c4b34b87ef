/*
 * Maps each monster sprite's DataID to a file path string, read from any number of worksheets or
 * merged from loaded records. ImportWorksheets walks each sheet with a WorksheetReader over the
 * Sprite and FilePath columns. It keeps the first path seen for each sprite and reports later rows
 * that disagree. GetPathForAsset reads that map, and ProcessLoadedRecords merges other loaded
 * instances of this table into it.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;


namespace GameShared
{
    [JsonObject(MemberSerialization.OptIn)]
    public class MonstersClientTable : IMultiFileStaticDataTable
    {
        private const string FILE_PATH = "FilePath";
        private const string ASSET_ID = "Sprite";
        /// <summary>
        /// Passed as the fallback to GetString for the FilePath column.
        /// </summary>
        private const string DEFAULT_FILE_PATH = "Assets/Prefabs/Combat/Monsters";
        
        [JsonProperty]
        public Dictionary<DataID, string> PathForAsset { get; private set; }
        /// <summary>
        /// Kept between calls. Adding the two names again is harmless because a HashSet ignores
        /// duplicates.
        /// </summary>
        private HashSet<string> headers = new HashSet<string>();

        public MonstersClientTable() : base()
        {
            PathForAsset = new Dictionary<DataID, string>();
        }
        
        public void ImportWorksheets(IWorksheetImportManager importManager,
							  Dictionary<string, string[,]> worksheets,
							  ErrorCollector ec)
        {
            headers.Add(FILE_PATH);
            headers.Add(ASSET_ID);

            //read all worksheets

            foreach (KeyValuePair<string, string[,]> kvp in worksheets)
            {
                string name = kvp.Key;
                string[,] data = kvp.Value;

                int rowCount = data.GetLength(0);

                // An empty sheet is reported and skipped, so the remaining sheets still import.
                if (rowCount < 1)
                {
                    ec.Add(string.Format("Error: No rows in worksheet: {0}", name));
                    continue;
                }

                WorksheetReader reader = WorksheetReader.Create(worksheets, name, headers);
            
                while (reader.Advance())
                {
                    DataID assetId = DataID.GetOrCreate(reader.GetString(ASSET_ID, String.Empty));
                    string resultPath = reader.GetString(FILE_PATH, DEFAULT_FILE_PATH);

                    string currentPath;
                    // A sprite listed twice with the same path is accepted silently. With two
                    // different paths the first is kept, and the error names both.
                    if (PathForAsset.TryGetValue(assetId, out currentPath))
                    {
                        if(resultPath.CompareTo(currentPath) != 0)
                        {
                            ec.Add(string.Format("Sprite [{0}] first listed with path [{1}] is now listed with path [{2}]", assetId.Name, currentPath, resultPath));
                        }
                    }
                    else
                        PathForAsset.Add(assetId, reader.GetString(FILE_PATH, DEFAULT_FILE_PATH));
                }
            }
        }

        public void Verify(ErrorCollector ec)
        {
            
        }

        public IEnumerable<DataID> GetIDs()
        {
            return PathForAsset.Keys;
        }

        public string GetPathForAsset(DataID assetID)
        {
            // Throws KeyNotFoundException for a sprite that was never imported or loaded.
            return PathForAsset[assetID];
        }
        
        public void ProcessLoadedRecords(IEnumerable<object> records)
        {
            foreach (var j_record in records)
            {
                // Each record must be a MonstersClientTable, and a sprite present in two records
                // makes Add throw.
                var j_MonstersClientTable = (MonstersClientTable)j_record;
                foreach (var j_PathToAsset in j_MonstersClientTable.PathForAsset)
                {
                    PathForAsset.Add(j_PathToAsset.Key, j_PathToAsset.Value);
                }
            }
        }
    }
}
