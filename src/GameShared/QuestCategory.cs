/*
 * Defines a quest category row from the Main sheet. Verify reports conflicting flags and an
 * unknown reward panel, then runs the base checks last.
 */
using Newtonsoft.Json;

namespace GameShared
{
	[JsonObject(MemberSerialization.OptIn)]
    public class QuestCategory : StaticDataObject
    {
		public QuestCategory()
		{

		}

		[JsonProperty]
		[WorksheetField]
		public string Name { get; private set; }
		
		[JsonProperty]
		[WorksheetField]
		public string Description { get; private set; }

		/// <summary>
		/// DefaultValueHandling.Include keeps this in the serialized output even when it is 0;
		/// Enabled does the same for false.
		/// </summary>
		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
		[WorksheetField]
		public int Priority { get; private set; }

		[JsonProperty]
                [WorksheetField("Min Count")]
                public int MinCount { get; private set; }

		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
                [WorksheetField]
                public bool Enabled { get; private set; }
		
		[JsonProperty]
		[WorksheetField]
		public bool Daily { get; private set; }

		[JsonProperty]
		[WorksheetField("Increments Claimable Count")]
		public bool IncrementsClaimableCount { get; private set; }
		
		[JsonProperty]
		[WorksheetField]
		public bool Hidden { get; private set; }
		
		[JsonProperty]
		[WorksheetField("Auto Claim")]
		public bool AutoClaim { get; private set; }

		[JsonProperty]
		[WorksheetField("Reward Panel")]
		public DataID RewardPanel { get; private set; }



		public override string MainSheet
		{
			get { return "Main"; }
		}

		public override void Verify(ErrorCollector ec)
		{
			// A hidden category may not also increment the claimable count; either flag on its own
			// is allowed.
			if (Hidden && IncrementsClaimableCount)
			{
				ec.Add("Hidden quests are not allowed to increment claimable count.");
			}

			DataID panelID = RewardPanel;
			// An unset panel (DataID.Invalid) skips the lookup; a set panel must exist in
			// PanelConfigTable.
			if (panelID != DataID.Invalid)
			{
				if (StaticDataProvider.Get<PanelConfigTable>().Get(panelID) == null)
				{
					ec.Add($"Reward Panel [{panelID.Name}] not in the panel config table.");
				}
			}

			base.Verify(ec);
		}
	}
}
