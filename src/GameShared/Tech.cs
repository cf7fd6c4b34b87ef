/*
 * Defines a research tech row with its worksheet reading and its checks. ReadFromExcelWorksheet
 * builds Costs by pairing the numbered cost item and cost progression columns by position, and
 * reads the numbered research requirement columns into RequiredResearch. Verify checks the
 * category and each cost item's bag and type, and checks that the cost and time progressions never
 * decrease. VerifyRequiredTech separately gives each requirement this tech and the whole
 * TechTable. The level getters look up a progression in ProgressionTable on every call.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using GameShared.Combat;

namespace GameShared
{
	/// <summary>
	/// Declares the repeated column patterns that ReadFromExcelWorksheet reads by hand, since no
	/// field attribute covers them.
	/// </summary>
	[WorksheetExtraHeaders(new string[] {
		COSTTYPE, COSTPROG, COL_RESEARCH_PREREQ_DID, COL_RESEARCH_PREREQ_RANK
	})]
	[JsonObject(MemberSerialization.OptIn)]
	public class Tech : StaticDataObject
	{
		private const string COL_RESEARCH_PREREQ_DID = "{{Research Req \\d+ DID}}";
		private const string COL_RESEARCH_PREREQ_RANK = "{{Research Req \\d+ Rank}}";
		private const string COSTTYPE = "{{Cost DID \\d*}}";
		private const string COSTPROG = "{{Cost Progression \\d*}}";

		public Tech()
		{
		}

		[JsonProperty]
		[WorksheetField(isRequired: false)]
		public int Row { get; private set; }

		[JsonProperty]
		[WorksheetField(isRequired: false)]
		public int Column { get; private set; }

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
		[WorksheetField(isRequired: false)]
		public DataID Category { get; private set; }

		[JsonProperty]
		[WorksheetField("Max Ranks")]
		public int MaxRanks { get; private set; }

		[JsonProperty]
		[WorksheetField("Time Progression")]
		public DataID TimeProgressionDID { get; private set; }

		[JsonProperty]
		[WorksheetField("Power Progression")]
		public DataID PowerProgressionDID { get; private set; }

                [JsonProperty]
                public IList<DataID> ResearchProperties { get; private set; }

		[JsonProperty]
		[WorksheetField("Building Level Req Progression")]
		public DataID BuildingLevelReqProgressionDID { get; private set; }

		[JsonProperty]
		//since there are multiple requirements, this is a coded field.
		public IList<ResearchRequirement> RequiredResearch { get; private set; }

		[JsonProperty]
		[WorksheetField("{{Visual Req \\d*}}")]
		public List<DataID> VisualRequirements { get; private set; }

		[JsonProperty]
		public List<ItemProgression> Costs { get; private set; }

		// Looks up the time progression on each call and evaluates it at the given level as an
		// int.
		public int GetResearchTimeForTechLevel(int level)
		{
			var progression = StaticDataProvider.Get<ProgressionTable>().Get(TimeProgressionDID);
			return progression.GetValue<int>(level);
		}
		
		public int GetBuildingLevelRequirementForTechLevel(int level)
		{
			var progression = StaticDataProvider.Get<ProgressionTable>().Get(BuildingLevelReqProgressionDID);
			return progression.GetValue<int>(level);
		}

		public int GetPowerForTechLevel(int level)
		{
			var progression = StaticDataProvider.Get<ProgressionTable>().Get(PowerProgressionDID);
			return progression.GetValue<int>(level);
		}

		public override void Verify(ErrorCollector ec)
		{
			base.Verify(ec);

			if (StaticDataProvider.Get<TechCategoryTable>().Get(Category) == null)
			{
				ec.Add(string.Format("Category {0} is not actually a category", Category.Name));
			}

			var items = StaticDataProvider.Get<ItemTable>();
			foreach (ItemProgression ip in Costs)
			{
				var item = items.Get(ip.Item);
				if (item == null)
				{
					ec.Add($"Cost [{ip.Item.Name}] is not an item!");
				}
				else
				{
					// Compares IDs, so a cost item must default to either the wallet bag or the
					// item bag.
					if (item.DefaultBag.ID != ReservedDataID.WalletBag.ID && item.DefaultBag.ID != ReservedDataID.ItemBag.ID)
					{
						ec.Add($"Cost Item [{ip.Item.Name}] is in [{item.DefaultBag.Name}] bag, but only 'wallet' and 'item' are supported.");
					}
					// This check is independent of the bag check, so one item can report both
					// errors.
					if (item.ItemType != "Currency" && item.ItemType != "CostItem")
					{
						ec.Add($"Cost Item [{ip.Item.Name}] is of type [{item.ItemType}], but only 'Currency' or 'CostItem' are supported.");
					}
				}
				// Runs for every cost, even when the item lookup above failed.
				ProgressionVerifier.VerifyNonDecreasingProgression<long>(ip.Progression, ec.Call($"{ip.Item.Name} Cost Progression {ip.Progression.Name}"));
			}

			ProgressionVerifier.VerifyNonDecreasingProgression<long>(TimeProgressionDID, ec.Call($"{TimeProgressionDID.Name} Research time Progression {TimeProgressionDID.Name}"));
		}

		// Unlike Verify, takes the TechTable as a parameter; each ResearchRequirement runs its own
		// checks with this tech and that table.
		public void VerifyRequiredTech(TechTable table, ErrorCollector ec)
		{
			for (int i = 0; i < RequiredResearch.Count; ++i)
			{
				var req = RequiredResearch[i];
				req.Verify(this, table, ec);
			}
		}

		public override void ReadFromExcelWorksheet(WorksheetReader reader, ErrorCollector ec)
		{
			base.ReadFromExcelWorksheet(reader, ec);

			List<ItemProgression> costs = new List<ItemProgression>();

			List<string> costTypes = reader.GetCollection(COSTTYPE);
			List<string> costProgressions = reader.GetCollection(COSTPROG);
			// The i-th Cost DID column is paired with the i-th Cost Progression column. Example:
			// two cost items and two progressions give two entries, in column order.
			for (int i = 0; i < costTypes.Count; ++i)
			{
				ItemProgression ip = new ItemProgression();
				ip.Item = DataID.GetOrCreate(costTypes[i]);
				ip.Progression = DataID.GetOrCreate(costProgressions[i]);
				costs.Add(ip);
			}

			Costs = costs;

			// Reads the numbered Research Req DID and Rank columns into the requirement list,
			// passing ec along for errors.
			RequiredResearch = LeveledRequirement<Tech, TechTable>.ReadFromExcelWorksheet<ResearchRequirement>(
				COL_RESEARCH_PREREQ_DID, COL_RESEARCH_PREREQ_RANK, reader, ec);
		}
	}
}
