/*
 * Defines a tech category row with display and unlock settings; Verify adds range checks after the
 * base checks.
 */
using Newtonsoft.Json;

namespace GameShared
{
	[JsonObject(MemberSerialization.OptIn)]
    public class TechCategory : StaticDataObject
    {
		public TechCategory()
		{

		}

		[JsonProperty]
		[WorksheetField(isRequired: false)]
		public string Name { get; private set; }

		[JsonProperty]
		[WorksheetField(isRequired: false)]
		public string Description { get; private set; }

		[JsonProperty]
		[WorksheetField(isRequired: false)]
		public string Icon { get; private set; }

		[JsonProperty]
		[WorksheetField("Unlock College Level", isRequired: false)]
		public int UnlockCollegeLevel { get; private set; }

		[JsonProperty]
		[WorksheetField("UI Sort Order", isRequired: false)]
		public int UISortOrder { get; private set; }

		[JsonProperty]
		[WorksheetField("Display in Grid", isRequired: false)]
		public bool DisplayInGrid { get; private set; }

		public override void Verify(ErrorCollector ec)
		{
			base.Verify(ec);
			// Level 0 is allowed; only negative unlock levels are rejected.
			if (UnlockCollegeLevel < 0)
			{
				ec.Add(string.Format("Invalid unlock level provided {0}", UnlockCollegeLevel));
			}
			// A sort order above 0 is required only for categories shown in the grid; other
			// categories may keep 0 or negative values.
			if(UISortOrder <= 0 && DisplayInGrid)
			{
				ec.Add($"Invalid UI Sort Order value: {UISortOrder}. Value must be integer greater than zero.");
			}
		}

		public override void ReadFromExcelWorksheet(WorksheetReader reader, ErrorCollector ec)
		{
			base.ReadFromExcelWorksheet(reader, ec);

		}
	}
}
