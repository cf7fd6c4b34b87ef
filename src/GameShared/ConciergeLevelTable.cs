/*
 * Imports the concierge sheet into a single ConciergeLevels object and passes verification to it.
 * ImportWorksheets reads rows from the "Main" sheet, which must carry the SLA ID and Min Spend
 * headers. It appends one level per row in sheet order and stores the result under the fixed
 * ConciergeLevels ID. Verify runs each stored object's checks under a labelled sub-collector, and
 * GetIDs maps the stored keys back to DataIDs.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace GameShared
{
    [JsonObject(memberSerialization: MemberSerialization.OptIn)]
    public class ConciergeLevelTable : IWorksheetImporter, ISimpleStaticDataTable
    {

        #region Constants
        private const string CONCIERGE_LEVEL_SHEET = "Main";
        private const string HEADER_SLA_ID = "SLA ID";
        private const string HEADER_MIN_SPEND = "Min Spend";

        #endregion

        #region Fields/Properties
        [JsonProperty]
        public Dictionary<long, ConciergeLevels> Objects { get; set; }

        #endregion

        #region Constructor
        public ConciergeLevelTable()
        {
            Objects = new Dictionary<long, ConciergeLevels>();
        }
        #endregion

        #region Importer Methods

        public virtual void ImportWorksheets(IWorksheetImportManager importManager, Dictionary<string, string[,]> i_worksheets, ErrorCollector ec)
        {
            var requireHeaders = new HashSet<string>() { HEADER_SLA_ID, HEADER_MIN_SPEND };
            var worksheet = WorksheetReader.Create(i_worksheets, CONCIERGE_LEVEL_SHEET, requireHeaders, null, false);

            // All rows go into this one object, so the ordering rules in ConciergeLevels.Verify
            // apply to the sheet's row order.
            var levels = new ConciergeLevels();
            //Need a DataID so that we can use it with StaticDataObjectTable.Verify(...)
            levels.DID = new DataID("ConciergeLevels");

            var s = 0;
            var min = 0;
            while(worksheet.Advance())
            {
                s = worksheet.GetInt(HEADER_SLA_ID, 0);
                min = worksheet.GetInt(HEADER_MIN_SPEND, 0);
                var level = new ConciergeLevel(s, min);
                levels.Levels.Add(level);
            }

            // Dictionary.Add throws on an existing key, so importing twice into the same table
            // fails at this line.
            Objects.Add(levels.DID.ID, levels);
        }

        #endregion

        #region Public
        public void Verify(ErrorCollector ec)
        {
            foreach (var obj in Objects.Values)
            {
                // An exception from one object's checks becomes a recorded error, and the loop
                // still verifies the remaining objects.
                try
                {
                    obj.Verify(ec.Call(string.Format("Verify {0}", obj.DID.Name)));
                }
                catch (Exception e)
                {
                    ec.Add(string.Format("Verify exception for {0}: {1}", obj.DID.Name, e));
                }
            }
        }

        public IEnumerable<DataID> GetIDs()
        {
            IList<DataID> ids = new List<DataID>();
            foreach (var pair in Objects)
            {
                // Keys are DataID.ID values, so the current service resolves each one back to its
                // DataID.
                ids.Add(DataIDService.Current.GetDataIDByID(pair.Key));
            }
            return ids;
        }

        #endregion

    }
}
