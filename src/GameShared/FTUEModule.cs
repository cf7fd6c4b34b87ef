/*
 * Defines an FTUE module as an ordered list of stage IDs, and during verification checks that each
 * listed stage exists in the FTUEStageTable.
 */
using System.Collections.Generic;
using Newtonsoft.Json;


namespace GameShared
{
    [JsonObject(MemberSerialization.OptIn)]
    public class FTUEModule : StaticDataObject
    {
        /// <summary>
        /// Every column whose header fits the Stage pattern feeds this list.
        /// </summary>
        [JsonProperty]
        [WorksheetField("{{Stage .*}}")]
        public List<DataID> Stages { get; set; }

        public override void Verify(ErrorCollector ec)
        {
            base.Verify(ec);

            var stagesTable = StaticDataProvider.Get<FTUEStageTable>();
            
            FTUEStage stage;
            foreach (DataID stageId in Stages)
            {
                // A missing stage is reported by name and the loop continues, so one run lists all
                // of them.
                if (!stagesTable.TryGet(stageId, out stage))
                {
                    ec.Add(string.Format("Could not find stage {0} in the stages table", stageId.Name));
                }
            }
        }
    }
}
