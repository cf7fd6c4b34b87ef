/*
 * Defines ripcords: named switches with enabled flags per environment and a list of other ripcords
 * they require. Ripcord reads three extra worksheet columns into a map from environment to flag.
 * RipcordTable.Verify first reports requirement IDs that are not in the table, then searches each
 * ripcord's chain of requirements depth-first for cycles.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace GameShared
{
	[JsonObject(MemberSerialization.OptIn)]
	[WorksheetExtraHeaders(new string[] { 
		MIABENABLED,
		DEVENABLED,
		PRODENABLED })]
	public class Ripcord : StaticDataObject
	{
		public Ripcord() { }

		// These are the header names of the extra worksheet columns; they feed both the
		// WorksheetExtraHeaders attribute and ReadFromExcelWorksheet.
		private const string DEVENABLED = "DevEnabled";
		private const string MIABENABLED = "MiabEnabled";
		private const string PRODENABLED = "ProdEnabled";

		[JsonProperty]
		[WorksheetField]
		public string Description { get; private set; }

		[JsonProperty]
		[WorksheetField("{{Required Ripcord .*}}")]
		public List<DataID> RequiredRipcords { get; private set; }

		[JsonProperty]
		// set in readfromworksheet
		public Dictionary<string, bool> EnvironmentToEnabledMapping { get; private set; }

		[JsonProperty]
		[WorksheetField]
		public bool ProdDisabledFeedback { get; private set; }

		[JsonProperty]
		[WorksheetField]
		private bool DefaultValue { get; set; }
		
		[JsonProperty]
		[WorksheetField]
		public int ProdChangelist { get; private set; }

		public override void Verify(ErrorCollector ec)
		{
			base.Verify(ec);

			// Indexing "prod" throws KeyNotFoundException unless the map holds that key, which
			// ReadFromExcelWorksheet adds.
			if (EnvironmentToEnabledMapping["prod"] && ProdDisabledFeedback)
			{
				ec.Add(string.Format("{0} is enabled for prod but has it's disabled feedback enabled", DID.Name));
			}
		}

		public override void ReadFromExcelWorksheet(WorksheetReader reader, ErrorCollector ec)
		{
			base.ReadFromExcelWorksheet(reader, ec);
			EnvironmentToEnabledMapping = new Dictionary<string, bool>();
			EnvironmentToEnabledMapping.Add("mgp-in-a-box", reader.GetBool(MIABENABLED));
			EnvironmentToEnabledMapping.Add("dev", reader.GetBool(DEVENABLED));
			EnvironmentToEnabledMapping.Add("prod", reader.GetBool(PRODENABLED));
		}
	}

	[JsonObject(MemberSerialization.OptIn)]
	public class RipcordTable : StaticDataObjectTable<Ripcord> 
	{
		bool circularDetected = false;

		public override void Verify(ErrorCollector ec)
		{
			base.Verify(ec);
			
			foreach (Ripcord r in this.Values)
			{
				if (r.RequiredRipcords == null)
				{
					continue;
				}
				// testing of getting requirement ripcords
				foreach (DataID reqR in r.RequiredRipcords)
				{
					// This only reports a missing ripcord. The cycle search below skips unknown IDs.
					if (this.Get(reqR) == null)
					{
						ec.Add(string.Format("Attempted to get required ripcord {0} for ripcord {1} but was not found", reqR.Name, r.DID.Name));
					}
				}
			}

			// loop for circular requiremets
			List<DataID> checkList = new List<DataID>();

			int index = 0;

			foreach (Ripcord r in this.Values)
			{
				checkList.Clear();
				checkList.Add(r.DID);

				InnerLoop(ec, checkList, r, index);

				// The outer loop stops after the first root whose search set circularDetected, so
				// ripcords later in the table are not searched.
				if (circularDetected)
				{
					break;
				}
			}
		}

		private void InnerLoop(ErrorCollector ec, List<DataID> ripcords, Ripcord ripcord, int index)
		{
			// The first newIndex slots of ripcords hold the path from the root down to and
			// including this ripcord.
			int newIndex = index + 1;
			
			if (ripcord.RequiredRipcords == null || ripcord.RequiredRipcords.Count <= 0)
			{
				return;
			}

			foreach (DataID reqR in ripcord.RequiredRipcords)
			{
				// Before each requirement is tested, this drops whatever a previous sibling's
				// recursion appended, restoring the path to root through current. Example: A
				// requires B and B requires A. The path starts as [A], B is added to make [A,B],
				// and the search recurses into B at index 1. A is already on the path, so the
				// error lists A, B, A.
				ripcords.RemoveRange(newIndex, ripcords.Count - newIndex);

				if (ripcords.Contains(reqR))
				{
					StringBuilder sb = new StringBuilder();
					foreach (DataID id in ripcords)
					{
						sb.AppendFormat("{0}\n", id.Name);
					}
					sb.Append(reqR.Name);
					ec.Add(string.Format("Circular loop detected [{0}]", sb.ToString()));
					circularDetected = true;
					// This break ends only the current level; the callers further up the stack
					// keep iterating over their own requirements.
					break;
				}

				ripcords.Add(reqR);

				Ripcord newRipcord = this.Get(reqR);
				// An unknown ID extends the path but is not followed, and the first loop in Verify
				// has already reported it.
				if (newRipcord == null)
				{
					continue;
				}

				InnerLoop(ec, ripcords, newRipcord, newIndex);
			}
		}
	}
}
