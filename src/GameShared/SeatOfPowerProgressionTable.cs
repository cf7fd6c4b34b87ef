/*
 * Turns seat-of-power worksheet rows into progressions, so that each named buff or debuff with a
 * numeric value becomes a TableProgression<double> with a single entry. ImportWorksheets rebuilds
 * Progressions, reads three groups of name/value columns per row through CreateDictionary, and
 * then registers the result as ProgressionTable static data. When several records are loaded
 * instead, ProcessLoadedRecords merges their progressions into this table. IDs come from
 * SeatOfPowerTable.CreateDataIDStringForProgression.
 */
using System;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;
using System.Globalization;

namespace GameShared
{
	[JsonObject(MemberSerialization.OptIn)]
    [ExcludeFromDataIDRemovalValidation]
	public class SeatOfPowerProgressionTable : IWorksheetImporter, IMultiFileStaticDataTable, IStaticDataTable, IProgressionTable
    {
		/// <summary>
		/// These are column header patterns that are read back as collections through
		/// GetCollection. Each pattern for buff names is paired with a pattern for buff values.
		/// </summary>
		const string REGION_NON_OWNER_BUFFS = @"{{Region Non-Owner Buffs.*}}";
		const string REGION_NON_OWNER_BUFF_VALUES = @"{{Region Non-Owner Buff Value.*}}";
		const string REGION_OWNER_BUFFS = @"{{Region Owner Buffs.*}}";
		const string REGION_OWNER_BUFF_VALUES = @"{{Region Owner Buff Value.*}}";
        const string INSUFFICIENT_FOLLOWERS_DEBUFFS = @"{{Insufficiant Followers Debuffs.*}}";
        const string INSUFFICIENT_FOLLOWERS_DEBUFF_VALUE = @"{{Followers Debuff Value.*}}";

        [JsonProperty]
        public Dictionary<long, IProgression> Progressions { get; private set; }

        // loading method requried for IMultiFileStaticDataTable
        public void ProcessLoadedRecords(IEnumerable<object> records)
        {
            // no special combineing, just combine all into single list
            foreach (IProgressionTable progressionTable in records)
            {
                // Progressions must already exist before this runs, and a key that appears in two
                // records makes Add throw.
                foreach (KeyValuePair<long, IProgression> pair in progressionTable.Progressions)
                {
                    Progressions.Add(pair.Key, pair.Value);
                }
            }
        }
       
        HashSet<string> headers = new HashSet<string>();
        private void PopulateHeaders()
        {
            // The set is cleared and refilled before each import, then passed to
            // WorksheetReader.Create as its headers argument.
            headers.Clear();
            headers.Add(REGION_NON_OWNER_BUFFS);
			headers.Add(REGION_NON_OWNER_BUFF_VALUES);
			headers.Add(REGION_OWNER_BUFFS);
			headers.Add(REGION_OWNER_BUFF_VALUES);
            headers.Add(INSUFFICIENT_FOLLOWERS_DEBUFF_VALUE);
            headers.Add(INSUFFICIENT_FOLLOWERS_DEBUFFS);
		}

		public void ImportWorksheets(IWorksheetImportManager importManager, Dictionary<string, string[,]> worksheets, ErrorCollector ec)
		{
            PopulateHeaders();
            this.Progressions = new Dictionary<long, IProgression>();

			foreach (KeyValuePair<string, string[,]> keyValue in worksheets)
			{
                string worksheetName = keyValue.Key;
                string[,] rows = keyValue.Value;

				int rowsCount = rows.GetLength(0);
				if (rowsCount < 1)
				{
					ec.Add(string.Format("Error: No rows in worksheet: {0}", worksheetName));
					continue;
				}

				WorksheetReader reader = WorksheetReader.Create(worksheets, worksheetName, headers, null, false);
				while (reader.Advance())
				{
					string rowName = reader.GetCurrentRowName();

                    // non owner buffs
                    this.CreateDictionary(reader, SeatOfPowerProgressionTable.REGION_NON_OWNER_BUFFS, SeatOfPowerProgressionTable.REGION_NON_OWNER_BUFF_VALUES, rowName, "RegionNonOwnerBuff", ec);
					this.CreateDictionary(reader, SeatOfPowerProgressionTable.REGION_OWNER_BUFFS, SeatOfPowerProgressionTable.REGION_OWNER_BUFF_VALUES, rowName, "RegionOwnerBuff", ec);
					this.CreateDictionary(reader, SeatOfPowerProgressionTable.INSUFFICIENT_FOLLOWERS_DEBUFFS, SeatOfPowerProgressionTable.INSUFFICIENT_FOLLOWERS_DEBUFF_VALUE, rowName, "InsuffFollowerDebuff", ec);
				}
			}

			// This runs only after every sheet has been read, so the registered table holds all
			// the progressions that were parsed.
			WorksheetImportManager.AddToStaticData(this, typeof(ProgressionTable));
		}

		void CreateDictionary(WorksheetReader reader, string propNames, string propVals, string sopName, string type, ErrorCollector ec)
		{
			// The names and values are read by the same index i, so vals must have at least as
			// many entries as names, or vals[i] throws.
			List<string> names = reader.GetCollection(propNames);
			List<string> vals = reader.GetCollection(propVals);
			for(int i=0; i<names.Count; i++)
			{
                // If both the name and the value are empty, the pair is skipped silently. A name
                // without a value, or a value without a name, is reported. A pair is stored only
                // when both are present and the value parses.
                if (string.IsNullOrEmpty(names[i]))
                {
                    if (!string.IsNullOrEmpty(vals[i]))
                    {
                        ec.Add(string.Format("Error with row {0}, with pair {1} of {2}: missing name for value {3}", sopName, i + 1, type, vals[i]));
                    }
                } else if (string.IsNullOrEmpty(vals[i]))
                {
                    ec.Add(string.Format("Error with row {0}, with pair {1} of {2}: missing value for name {3}", sopName, i + 1, type, names[i]));
                } else
                {
                    double val;
                    // Parsing uses the invariant culture and allows thousands separators, so
                    // "1,250.5" gives 1250.5 whatever the machine's locale. Float also accepts
                    // exponent forms such as "2e3".
                    if (!double.TryParse(vals[i], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out val))
                    {
                        ec.Add(string.Format("Error with row {0}, with pair {1} of {2}: unable to read value {3} for name {4}", sopName, i + 1, type, vals[i], names[i]));
                    }
                    else
                    {
                        List<double> myList = new List<double>();
                        myList.Add(val);

                        // Example: row "Keep", group "RegionOwnerBuff" and name "Attack" give the
                        // ID string "KeepRegionOwnerBuffAttackProgression".
                        TableProgression<double> tp = new TableProgression<double>(DataID.GetOrCreate(SeatOfPowerTable.CreateDataIDStringForProgression(sopName, type, names[i])), myList);
                        try
                        {
                            // A second pair with the same row, group and name produces the same
                            // ID, so the Add failure is caught and reported as a duplicate.
                            this.Progressions.Add(tp.DID, tp);
                        } catch (Exception)
                        {
                            ec.Add(string.Format("{0}: Duplicate property [{1}] (property group: {2})", sopName, names[i], type));
                        }
                    }
                }
            }
		}

        /// <summary>
        /// No checks are run on the imported progressions.
        /// </summary>
        public void Verify(ErrorCollector ec)
        {
            
        }

        public IEnumerable<DataID> GetIDs()
        {
            IList<DataID> ids = new List<DataID>();
            foreach(KeyValuePair<long, IProgression> pair in this.Progressions)
            {
                // Keys are stored as long, so each one is turned back into its DataID through the
                // current DataIDService.
                ids.Add(DataIDService.Current.GetDataIDByID(pair.Key));
            }
            return ids;
        }
    }
}
