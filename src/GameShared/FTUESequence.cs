/*
 * Describes one first-time user experience sequence loaded from a worksheet. It holds a list of
 * module IDs plus the flags and minimum client version that FTUESequenceTable uses to choose
 * between sequences. Verify reports each module ID that has no entry in the FTUEModuleTable.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Turbine;

namespace GameShared
{
	[JsonObject(MemberSerialization.OptIn)]
	public class FTUESequence : StaticDataObject
	{
		[JsonProperty]
		[WorksheetField("{{Module \\d+}}")]
		public List<DataID> Modules { get; set; }

        [JsonProperty]
        [WorksheetField("Default (Deprecated)")]
        public bool Default { get; set; }

		[JsonProperty]
		[WorksheetField("Content Asset")]
		public string ContentAsset { get; set; }

		/// <summary>
		/// Included even when 0, so the value is always written; the table treats 0 or less as
		/// never matching a client version.
		/// </summary>
		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
		[WorksheetField("MinClientVersion")]
		public Int32 MinClientVersion { get; set; }
		
        [JsonProperty]
		[WorksheetField()]
		public Boolean LocalBuildDefault{ get; set; }

        public override void Verify(ErrorCollector ec)
        {
            base.Verify(ec);

            FTUEModuleTable moduleTable = StaticDataProvider.Get<FTUEModuleTable>();
            foreach(DataID DID in Modules)
            {
                FTUEModule module = null;
                if(!moduleTable.TryGet(DID, out module))
                {
                    ec.Add(string.Format("{0} is not a valid entry in the module table", DID.Name));
                }
            }
        }
	}
}
