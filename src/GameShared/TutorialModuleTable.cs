/*
 * Loads TutorialModule_V1 rows into two table types that use the same import steps. Each import
 * reads the module's main sheet using the column names taken from the module type. It adds every
 * parsed object under its DID's ID, then runs PostProc. Each module's Verify checks that every
 * stage ID it lists exists in the stage table.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace GameShared
{
    [JsonObject(MemberSerialization.OptIn)]
    public class TutorialModuleTable: StaticDataObjectTable<TutorialModule_V1>
    {
        
        public TutorialModuleTable()
        { }

        
        public override void ImportWorksheets(IWorksheetImportManager importManager, Dictionary<string, string[,]> i_worksheets, ErrorCollector ec)
        {
            // This instance is used only to find the sheet name to read.
            TutorialModule_V1 module = new TutorialModule_V1();
            HashSet<string> columnNames = new HashSet<string>();
            
            // The header names come from the module type and limit which columns the reader maps.
            WorksheetUtils.GetColumnHeaderNames(typeof(TutorialModule_V1), columnNames, null);
            
            WorksheetReader reader = WorksheetReader.Create(i_worksheets, module.MainSheet, columnNames, null, true);
            // AddObject is the callback for each object that is read, so the objects are stored by
            // ID.
            ReadObjects<TutorialModule_V1>(reader, ec, AddObject);

            PostProc(ec);
        }

        private void AddObject(TutorialModule_V1 staticObject)
        {
            this.Objects.Add(staticObject.DID.ID, staticObject);
        }
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class TutorialModuleTable_V1 : StaticDataObjectTable<TutorialModule_V1>
    {


        public override void ImportWorksheets(IWorksheetImportManager importManager, Dictionary<string, string[,]> i_worksheets, ErrorCollector ec)
        {
            TutorialModule_V1 module = new TutorialModule_V1();
            HashSet<string> columnNames = new HashSet<string>();

            WorksheetUtils.GetColumnHeaderNames(typeof(TutorialModule_V1), columnNames, null);

            WorksheetReader reader = WorksheetReader.Create(i_worksheets, module.MainSheet, columnNames, null, true);
            ReadObjects<TutorialModule_V1>(reader, ec, AddObject);

            PostProc(ec);
        }

        private void AddObject(TutorialModule_V1 staticObject)
        {
            this.Objects.Add(staticObject.DID.ID, staticObject);
        }
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class TutorialModule_V1: StaticDataObject
    {
        public TutorialModule_V1()
        { 
        }

        [JsonProperty, WorksheetField("Save Completion", false)]
        public bool SaveCompletion { get;private set;}

        [JsonProperty, WorksheetField("{{Stage .*}}", false)]
        public List<DataID> Stages { get; set; }

        /// <summary>
        /// The base checks run first, and then the stage references are checked.
        /// </summary>
        public override void Verify(ErrorCollector ec)
        {
            base.Verify(ec);

            TutorialStageTable stageTable = StaticDataProvider.Get<TutorialStageTable>();
            TutorialStage_V1 stage;
            // Every missing stage ID gets its own error, and the loop goes on so that all of them
            // are listed.
            foreach (DataID id in this.Stages)
            {
                if (!stageTable.TryGet(id, out stage))
                {
                    ec.Add(string.Format("Could not find stage {0} in the stages table", id.Name));
                }
            }
        }
    }
}
