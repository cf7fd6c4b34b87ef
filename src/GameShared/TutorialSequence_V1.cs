/*
 * Static data row for one tutorial sequence. It holds what triggers the sequence (a trigger type,
 * a main parameter, extra parameters and a numeric value), its completion and repeat settings, an
 * optional vector sequence and the list of module IDs it runs. The trigger type is read by hand
 * from an extra worksheet header and parsed as an enum. Verify checks every module ID against
 * TutorialModuleTable.
 */
using System;
using System.Collections.Generic;
using Turbine.Resources;
using Newtonsoft.Json;

namespace GameShared
{
	[JsonObject(MemberSerialization.OptIn)]
	[WorksheetExtraHeaders(new string[] {
		TRIGGEREDONTYPE			})]
	public class TutorialSequence_V1: StaticDataObject
	{
		// Header of the column that holds the trigger type as text. It is listed in
		// WorksheetExtraHeaders and read in ReadFromExcelWorksheet, since TriggeredOnType has no
		// WorksheetField.
		private const string TRIGGEREDONTYPE = "Triggered On Type";

		[JsonProperty]
		public TutorialTriggeredOnType TriggeredOnType { get; set; }

		[JsonProperty]
		[WorksheetField("TriggeredOnParameter")]
		public string TriggeredOnParameter { get; set; }

		[JsonProperty]
		[WorksheetField("{{AdditionalParameter.*}}")]
		public List<string> TriggeredOnParameterList { get; set; }

		[JsonProperty]
		[WorksheetField("TriggeredOnValue")]
		public int TriggeredOnValue { get; set; }

		[JsonProperty]
		[WorksheetField("Save Completion")]
		public bool SaveCompletion { get; private set; }

		[JsonProperty]
		[WorksheetField("Deprecated CL")]
		public int DeprecatedChangeList { get; private set; }

		[JsonProperty]
		[WorksheetField("Vector Sequence")]
		public DataID VectorSequence { get; private set; }

		[JsonProperty]
		[WorksheetField("Repeat Cooldown")]
        public int RepeatCooldown { get; private set; }

		[JsonProperty]
		[WorksheetField("{{Module \\d+}}")]
		public List<DataID> Modules { get; set; }

		public override void ReadFromExcelWorksheet(WorksheetReader reader, ErrorCollector ec)
		{
			base.ReadFromExcelWorksheet(reader, ec);

			var strVal = reader.GetString(TRIGGEREDONTYPE, "");
			// An empty cell keeps the enum's default value. Enum.Parse here is case-sensitive and
			// throws ArgumentException for text that is not a member name, instead of adding to
			// ec.
			if(!string.IsNullOrEmpty(strVal))
			{
				TriggeredOnType = (TutorialTriggeredOnType)Enum.Parse(typeof(TutorialTriggeredOnType), strVal);
			}
		}
		public override void Verify(ErrorCollector ec)
		{
            base.Verify(ec);
            var moduleTable = StaticDataProvider.Get<TutorialModuleTable>();
            // Each missing module adds its own error, so two bad IDs give two errors.
            foreach (var moduleDID in Modules)
            {
                TutorialModule_V1 module = null;
                if (!moduleTable.TryGet(moduleDID, out module))
                {
                    ec.Add(string.Format("{0} is not a valid entry in the module table", moduleDID.Name));
                }
            }
        }
	}
}
