/*
 * Reads PvE camp definitions from the PvE Camps sheet. A definition row opens a camp, and the
 * troop and level rows beneath it belong to that camp. Errors are caught and reported row by row,
 * so one bad row does not stop the import. Camps are stored by numeric ID; GetCamp and GetIDs read
 * them back, and Verify runs each camp's own checks.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

using GameShared.Combat;


namespace GameShared
{
    [JsonObject(MemberSerialization.OptIn)]
    public class PvECampTable : IWorksheetImporter, ISimpleStaticDataTable
    {
        private const string PVE_CAMPS_SHEET = "PvE Camps";
        
        [JsonProperty]
        public Dictionary<long, PvECampDef> Objects { get; set; }

        public PvECampTable() : base()
        {
            Objects = new Dictionary<long, PvECampDef>();
        }

        public virtual void ImportWorksheets(IWorksheetImportManager importManager,
							  Dictionary<string, string[,]> i_worksheets,
							  ErrorCollector ec)
        {
            //read all worksheets

            var headerNames = new HashSet<string>();
            WorksheetUtils.GetColumnHeaderNames(typeof(PvECampDef), headerNames);
            WorksheetReader reader = WorksheetReader.Create(i_worksheets, PVE_CAMPS_SHEET, headerNames);
            
            // The camp that troop and level rows attach to. It changes only when a definition row
            // is reached.
            PvECampDef current = null;
            
            while (reader.Advance())
            {
                try
                {
                    // Order matters: troop and level rows must follow their definition row. Such a
                    // row placed before any definition row fails on the null current and is
                    // reported by the catch below.
                    if (PvECampDef.IsTroopRow(reader))
                    {
                        current.ReadTroopRowFromExcelWorksheet(reader, ec);
                        continue;
                    }

                    if (PvECampDef.IsLevelRow(reader))
                    {
                        current.ReadLevelRowFromExcelWorksheet(reader, ec);
                        continue;
                    }

                    current = new PvECampDef();
                    
                    current.ReadDefinitionRowFromExcelWorksheet(reader, ec);

                    // A repeated camp ID makes Add throw, and the catch below reports it.
                    Objects.Add(current.DID.ID, current);
                }
                catch (Exception e)
                {
                    ec.Add(string.Format("Error adding data near line {0}. Error message: {1}", reader.CurrentRow + 2, e));
                }
            }
        }
        
        public PvECampDef GetCamp(DataID id)
        {
            PvECampDef camp = null;
            
            if (!Objects.TryGetValue(id.ID, out camp))
            {
                // An unknown ID throws rather than returning null.
                throw new Exception("PvECampDef with ID " + id.ToString() + " does not exist");
            }
            
            return camp;
        }
        
        public void Verify(ErrorCollector ec)
        {
            foreach (PvECampDef def in Objects.Values)
            {
                try
                {
                    // Each camp gets its own ErrorCollector scope from Call, and an exception from
                    // one camp is recorded without skipping the rest.
                    def.Verify(ec.Call(string.Format("Verify {0}", def.DID.Name)));
                }
                catch (Exception e)
                {
                    ec.Add(string.Format("Verify exception for {0}: {1}", def.DID.Name, e));
                }
            }
        }

        public IEnumerable<DataID> GetIDs()
        {
            IList<DataID> ids = new List<DataID>();
            
            foreach (KeyValuePair<long, PvECampDef> kvp in Objects)
            {
                ids.Add(DataIDService.Current.GetDataIDByID(kvp.Key));
            }
            
            return ids;
        }
    }
}
