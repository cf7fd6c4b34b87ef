/*
 * Imports seat-of-power buff worksheets into property modders, one modder for each row and buff
 * group, keyed by data ID. ImportWorksheets refills the shared header set with PopulateHeaders,
 * then walks each worksheet's rows with a WorksheetReader and calls AddPropertyModder once for
 * each of the three groups of name and value columns. Each entry pairs a property ID with a parsed
 * double and a progression ID built from row, group and property. Verify and GetIDs read only the
 * collected modders, so they reflect whatever earlier imports added.
 */
using System;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Globalization;

namespace GameShared
{
	[JsonObject(MemberSerialization.OptIn)]
    [ExcludeFromDataIDRemovalValidation]
	public class SeatOfPowerPropertyModderTable : IWorksheetImporter, IStaticDataTable
    {
		const string REGION_NON_OWNER_BUFFS = @"{{Region Non-Owner Buffs.*}}";
		const string REGION_NON_OWNER_BUFF_VALUES = @"{{Region Non-Owner Buff Value.*}}";
		const string REGION_OWNER_BUFFS = @"{{Region Owner Buffs.*}}";
		const string REGION_OWNER_BUFF_VALUES = @"{{Region Owner Buff Value.*}}";
        const string INSUFFICIENT_FOLLOWERS_DEBUFFS = @"{{Insufficiant Followers Debuffs.*}}";
        const string INSUFFICIENT_FOLLOWERS_DEBUFF_VALUE = @"{{Followers Debuff Value.*}}";

        /// <summary>
        /// Serialized under the JSON name "Objects" and keyed by the long form of each modder's
        /// DataID. It is created once with the object and never cleared here, so entries stay
        /// across imports, and a second import of the same rows would hit a repeated key.
        /// </summary>
        [JsonProperty("Objects")]
        private Dictionary<long, PropertyModder> m_allPropertyMods = new Dictionary<long, PropertyModder>();

		/// <summary>
		/// Holds the name-column and value-column patterns for all three groups; the same set is
		/// passed to WorksheetReader.Create for every worksheet.
		/// </summary>
		HashSet<string> headers = new HashSet<string>();
		void PopulateHeaders()
		{
			// Clearing first keeps the set to exactly these six patterns however many times import
			// runs.
			headers.Clear();
			headers.Add(REGION_NON_OWNER_BUFFS);
			headers.Add(REGION_OWNER_BUFFS);
			headers.Add(INSUFFICIENT_FOLLOWERS_DEBUFFS);

			headers.Add(REGION_NON_OWNER_BUFF_VALUES);
			headers.Add(REGION_OWNER_BUFF_VALUES);
			headers.Add(INSUFFICIENT_FOLLOWERS_DEBUFF_VALUE);
		}
		
		public void ImportWorksheets(IWorksheetImportManager importManager, Dictionary<string, string[,]> worksheets, ErrorCollector ec)
		{
			PopulateHeaders();

			foreach (KeyValuePair<string, string[,]> keyValue in worksheets)
			{
                string worksheetName = keyValue.Key;
                string[,] rows = keyValue.Value;

				int rowsCount = rows.GetLength(0);
				// An empty worksheet is reported and skipped, and the remaining worksheets still
				// import.
				if (rowsCount < 1)
				{
					ec.Add(string.Format("Error: No rows in worksheet: {0}", worksheetName));
					continue;
				}

				WorksheetReader reader = WorksheetReader.Create(worksheets, worksheetName, headers, null, false);
				while (reader.Advance())
				{
					string rowName = reader.GetCurrentRowName();

					// The three groups are handled independently, so a count mismatch in one group
					// drops only that group for this row. Each call gets its own collector from
					// ec.Call with the row name.
					AddPropertyModder(reader, REGION_NON_OWNER_BUFFS, REGION_NON_OWNER_BUFF_VALUES, rowName, "RegionNonOwnerBuff", ec.Call(string.Format("{0}", rowName)));
					AddPropertyModder(reader, REGION_OWNER_BUFFS, REGION_OWNER_BUFF_VALUES, rowName, "RegionOwnerBuff", ec.Call(string.Format("{0}", rowName)));
					AddPropertyModder(reader, INSUFFICIENT_FOLLOWERS_DEBUFFS, INSUFFICIENT_FOLLOWERS_DEBUFF_VALUE, rowName, "InsuffFollowerDebuff", ec.Call(string.Format("{0}", rowName)));
				}
			}
		}

        private void AddPropertyModder(WorksheetReader reader, string propHeaders, string valueHeaders, string sopName, string type, ErrorCollector ec)
        {
            PropertyModder pm = new PropertyModder();
            // The modder ID is sopName + type + "s", for example "KeepRegionOwnerBuffs".
            pm.DID = DataID.GetOrCreate(sopName + type + "s");

			List<string> propertyNames = reader.GetCollection(propHeaders);
			List<string> propertyValueStrs = reader.GetCollection(valueHeaders);
            int nCount = propertyNames.Count;
            // The counts must match, or the whole group for this row is skipped.
            if (propertyValueStrs.Count != nCount)
            {
                ec.Add(string.Format("Mismatched PropMod Values and PropMod Properties! {0} values and {1} properties.", propertyValueStrs.Count, propertyNames.Count));
                return;
            }

			for (int i = 0; i < nCount; i++)
			{
				string propertyName = propertyNames[i];
                // A pair that is empty on both sides is skipped silently; a pair with only one
                // side filled is reported and skipped without stopping the loop.
                if (string.IsNullOrEmpty(propertyName))
                {
                    if (!string.IsNullOrEmpty(propertyValueStrs[i]))
                    {
                        // The header is a regex pattern, and this replaces the literal text "\d+",
                        // not digits. The pattern has no such text, so the header shows unchanged.
                        string propNameColumn = propHeaders.Replace(@"\d+", String.Format("{0}", i + 1));
                        ec.Add(string.Format("not found property to match value [{0}] for {1}", propertyValueStrs[i], propNameColumn));
                    }
                    continue;
                }
                else if (string.IsNullOrEmpty(propertyValueStrs[i]))
				{
                    string valueColumn = valueHeaders.Replace(@"\d+", String.Format("{0}", i + 1));
                    ec.Add(string.Format("not found value to match property {0} for {1}", propertyName, valueColumn));
					continue;
				}
                double buffValue;
				// Parsing uses the invariant culture with thousands separators allowed, so
				// "1,500.5" reads as 1500.5 on any machine locale. A value that fails is reported
				// and only that pair is skipped.
				if (!double.TryParse(propertyValueStrs[i], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out buffValue))
				{
                    string valueColumn = valueHeaders.Replace(@"\d+", String.Format("{0}", i + 1));
                    ec.Add(string.Format("Invalid buff value [{0}] for property [{1}] for {2}", propertyValueStrs[i], propertyName, valueColumn));
					continue;
				}
				// The sheet's property name text is used as is for the DataID of the property
				// being modified.
				var pme = new PropertyModderEntry(DataID.GetOrCreate(propertyName), buffValue);
				string progressionName = sopName + type + propertyName + "Progression";
				// Must build the same name as SeatOfPowerTable.CreateDataIDStringForProgression,
				// so each entry finds the progression made by SeatOfPowerProgressionTable.
				pme.Progression = DataID.GetOrCreate(progressionName);

				pm.PropMods.Add(pme);
			}
            // Groups with no valid entries are left out. Add throws if the same modder ID comes up
            // twice.
            if (pm.PropMods.Any())
            {
                m_allPropertyMods.Add(pm.DID, pm);
            }
            return;
        }

		/// <summary>
		/// Checking is left to each modder; this table adds no checks of its own and reports
		/// nothing when empty.
		/// </summary>
		public void Verify(ErrorCollector ec)
		{
            foreach (PropertyModder pm in m_allPropertyMods.Values)
            {
                pm.Verify(ec);
            }
        }

        /// <summary>
        /// Each long key is turned back into a DataID through DataIDService.Current, so that
        /// service must be set up before this runs.
        /// </summary>
        public IEnumerable<DataID> GetIDs()
        {
            IList<DataID> ids = new List<DataID>();
            foreach (KeyValuePair<long, PropertyModder> pair in this.m_allPropertyMods)
            {
                ids.Add(DataIDService.Current.GetDataIDByID(pair.Key));
            }
            return ids;
        }
    }
}
