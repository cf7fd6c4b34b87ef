using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using GameShared.Map;

namespace GameShared
{
	[JsonObject(MemberSerialization.OptIn)]
    [WorksheetExtraImporters(new Type[] { typeof(PropertyModderTable), typeof(ResearchPowerTable) })]
    public class TechTable : StaticDataObjectTable<Tech>
	{
		public const int MaxColumns = 10;

		/// <summary>
		/// Gets the max rows.
		/// </summary>
		/// <value>The max rows.</value>
		public int MaxRows { get { if (maxRows == 0) { maxRows = GetMaxRows(); } return maxRows; } }

		private int maxRows = 0;

		// A list of the techs by category 
		private Dictionary<DataID, IList<Tech>> categoryTechCache = new Dictionary<DataID, IList<Tech>>();

		/// <summary>
		/// Finds the MaxRows
		/// </summary>
		/// <returns>The max rows value</returns>
		protected int GetMaxRows()
		{
			int max = 0;

			foreach (var d in this.Objects)
			{
				if (d.Value.Row > max)
				{
					max = d.Value.Row;
				}
			}

			return max;
		}

		public bool TryGetTech(DataID category, out IList<Tech> tech)
		{
			// An empty cache triggers the build, so if there are no techs the scan repeats on
			// every call. Techs added after the first build are not picked up.
			if (this.categoryTechCache.Count == 0)
			{
				InitializeTechCache();
			}

			return this.categoryTechCache.TryGetValue(category, out tech);
		}

		/// <summary>
		/// Fills our category tech cache
		/// </summary>
		protected void InitializeTechCache()
		{
			foreach (var tech in Objects.Values)
			{
				IList<Tech> cachedList;
				if (this.categoryTechCache.TryGetValue(tech.Category, out cachedList) == false)
				{
					cachedList = new List<Tech>();
					// A new list is only stored for a category seen for the first time. Later
					// techs in the same category are appended to it.
					this.categoryTechCache[tech.Category] = cachedList;
				}
				cachedList.Add(tech);
			}
		}
		
		public override void Verify(ErrorCollector ec)
		{
			base.Verify(ec);

			foreach (Tech t in Objects.Values)
			{
				// Validate the visible requirements
				foreach (DataID requiredTech in t.VisualRequirements)
				{
					// Only visual requirements are checked here. Per-tech rules come from
					// VerifyRequiredTech, which gets an error scope named after the tech.
					if (!Objects.ContainsKey(requiredTech))
					{
						ec.Add(string.Format("Required tech {0} is not actually a tech", requiredTech.Name));
					}
				}

				// Do any content-specific verification for this tech
				t.VerifyRequiredTech(this, ec.Call(t.DID.Name));
			}
		}
	}
}
