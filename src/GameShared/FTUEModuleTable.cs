/*
 * Imports FTUE modules by driving the shared worksheet reader directly, storing each module under
 * its numeric ID, then running post-processing.
 */
using System.Collections.Generic;
using Newtonsoft.Json;


namespace GameShared
{
    [JsonObject(MemberSerialization.OptIn)]
    public class FTUEModuleTable : StaticDataObjectTable<FTUEModule>
    {
        public override void ImportWorksheets(IWorksheetImportManager importManager,
							  Dictionary<string, string[,]> i_worksheets,
							  ErrorCollector ec)
        {
            // This instance is used only to ask which sheet is the main one.
            var ftueModuleObj = new FTUEModule();
			HashSet<string> headerNames = new HashSet<string>();
			// Header names are gathered from the FTUEModule type before the reader is created.
			WorksheetUtils.GetColumnHeaderNames(typeof(FTUEModule), headerNames);
	        WorksheetReader reader = WorksheetReader.Create(i_worksheets, ftueModuleObj.MainSheet, headerNames, null, true);
			ReadObjects<FTUEModule>(reader, ec, AddObject);
			PostProc(ec);
        }
        
        private void AddObject(FTUEModule staticObject)
        {
            // A second module with the same ID makes Add throw.
            Objects.Add(staticObject.DID.ID, staticObject);
        }
    }
}
