/*
 * Imports keep definitions into a list and picks one by keep level. Import reads a folder path
 * from the Settings sheet, then one PlayerKeepInfo per row in sheet order. GetKeepForLevel relies
 * on that order, treating list position as the level. GetIDs reports the keeps by their Level
 * values.
 */
namespace GameShared.Map {
    using Turbine;
    using System;
    using Turbine.Logging;
    using System.Collections.Generic;
    using Newtonsoft.Json;
    
    
    [JsonObject(MemberSerialization=MemberSerialization.OptIn)]
    public class PlayerKeepTable : IWorksheetImporter, ISimpleStaticDataTable, IStaticDataTable {
        
        private static Turbine.Logging.ILogger Log = Turbine.Logging.LogManager.GetLogger<PlayerKeepTable>();
        
        [JsonProperty]
        public IList<PlayerKeepInfo> KeepPrefabs;
        
        [JsonProperty]
        public string FolderFilepath {
            get;
            private set;
        }
        
        public PlayerKeepTable() {
            KeepPrefabs = new System.Collections.Generic.List<PlayerKeepInfo>();
        }
        
        public void ImportWorksheets(IWorksheetImportManager importManager, Dictionary<string, string[,]> worksheets, ErrorCollector ec) {
            System.Collections.Generic.HashSet<string> settingsRequiredHeaders = new System.Collections.Generic.HashSet<string>();
            settingsRequiredHeaders.Add("FOLDER_FILEPATH");
            WorksheetReader reader = WorksheetReader.Create(worksheets, "Settings", settingsRequiredHeaders);
            // The first Settings row holds the folder path.
            reader.Advance();
            FolderFilepath = reader.GetStringNotNull("FOLDER_FILEPATH");
            reader = WorksheetReader.Create<PlayerKeepInfo>(worksheets);
            while (reader.Advance()) {
                try {
                    PlayerKeepInfo info = new PlayerKeepInfo();
                    info.ReadFromExcelWorksheet(reader, ec);
                    KeepPrefabs.Add(info);
                }
                catch (System.Exception ex) {
                    ec.Add(string.Format("Invalid data: [{0}] near line {1}", ex.Message, reader.CurrentRow));
                }
            }
        }
        
        public void Verify(ErrorCollector ec) {
            foreach (PlayerKeepInfo playerKeepInfo in KeepPrefabs) {
                playerKeepInfo.Verify(ec.Call(string.Format("Verify {0}", playerKeepInfo.DID.Name)));
            }
        }
        
        /// <summary>
        /// Level N maps to list position N minus 1, whatever each keep's Level field says, and
        /// out-of-range levels are clamped. With 5 keeps, level 0 gives the first, level 3 gives
        /// index 2 and level 7 gives the last. At least one keep is needed.
        /// </summary>
        public PlayerKeepInfo GetKeepForLevel(int level) {
            if ((level <= 0)) {
                Log.Debug("Requesting data for keep at or below level 0: {0}", level);
                return KeepPrefabs[0];
            }
            else {
                if ((level > KeepPrefabs.Count)) {
                    Log.Debug("Requesting data for higher level keep than we know about: {0}", level);
                    return KeepPrefabs[(KeepPrefabs.Count - 1)];
                }
                else {
                    return KeepPrefabs[(level - 1)];
                }
            }
        }
        
        public IEnumerable<DataID> GetIDs() {
            IList<DataID> dataIDs = new List<DataID>();
            // IDs are built from each keep's Level value, not from its DID.
            foreach (PlayerKeepInfo keepInfo in KeepPrefabs)
                dataIDs.Add(new DataID(keepInfo.Level));
            return dataIDs;
        }
    }
}
