/*
 * Turns each row's numbered title-buff and owner-buff pairs into one-step progressions, each
 * holding the single parsed value and named from the row name plus the property. All of them go
 * into one dictionary keyed by progression ID. After every worksheet is read, the table registers
 * itself with the static data under the ProgressionTable type. ProcessLoadedRecords fills the
 * dictionary a different way, by merging the progressions of several loaded tables.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;

namespace GameShared
{
	[JsonObject(MemberSerialization.OptIn)]
	[ExcludeFromDataIDRemovalValidation]
	public class TitleProgressionTable : IWorksheetImporter, IMultiFileStaticDataTable, IProgressionTable
	{
		private const string TITLE_BUFF_PROPERTIES	= @"{{Title Buff Property\d+}}";
		private const string TITLE_BUFF_VALUES		= @"{{Title Buff Value\d+}}";
		private const string OWNER_BUFF_PROPERTIES	= @"{{Owner Buff\d+}}";
		private const string OWNER_BUFF_VALUES		= @"{{Owner Buff Value\d+}}";
		
		[JsonProperty]
		public Dictionary<long, IProgression> Progressions { get; private set; }
		
		#region IMultiFileStaticDataTable Implementation
		public void ProcessLoadedRecords(IEnumerable<object> records)
		{
			foreach(IProgressionTable progTable in records)
			{
				foreach(KeyValuePair<long, IProgression> entry in progTable.Progressions)
				{
					// Keys from different records are added with Add, so an ID present in two
					// records throws.
					Progressions.Add(entry.Key, entry.Value);
				}
			}
		}
		#endregion

		HashSet<string> headers = new HashSet<string>();
		private void PopulateHeaders()
		{
			// Clearing before refilling keeps the set to exactly the four patterns on every
			// import; the reader receives them as its header set.
			headers.Clear();
			headers.Add(TITLE_BUFF_PROPERTIES);
			headers.Add(TITLE_BUFF_VALUES);
			headers.Add(OWNER_BUFF_PROPERTIES);
			headers.Add(OWNER_BUFF_VALUES);
		}
		#region IWorksheetImporter implementation
		public void ImportWorksheets(IWorksheetImportManager importManager, Dictionary<string, string[,]> worksheets, ErrorCollector ec)
		{
			PopulateHeaders();
			// Each import starts from an empty dictionary, discarding any earlier progressions.
			Progressions = new Dictionary<long, IProgression>();
			foreach(var entry in worksheets)
			{
				var name = entry.Key;
				var worksheet = entry.Value;
				
				var count = worksheet.GetLength(0);
				// A worksheet with no rows is reported and skipped, and the remaining worksheets
				// are still read.
				if (count < 1)
				{
					ec.Add(string.Format("Error: No rows in worksheet: {0}", name));
					continue;
				}
				var reader = WorksheetReader.Create(worksheets, name, headers);
				while(reader.Advance())
				{
					var rowName = reader.GetCurrentRowName();
					CreateDictionary(reader, TITLE_BUFF_PROPERTIES, TITLE_BUFF_VALUES, rowName, ec);
					CreateDictionary(reader, OWNER_BUFF_PROPERTIES, OWNER_BUFF_VALUES, rowName, ec);
				}
			}
			WorksheetImportManager.AddToStaticData(this, typeof(ProgressionTable));
		}

		private void CreateDictionary(WorksheetReader reader, string propNames, string propVals, string titleName, ErrorCollector ec)
		{
			var properties = reader.GetCollection(propNames, false);
			var valueStrs = reader.GetCollection(propVals, false);
			// Each value is read at its property's index, so the value collection must be at least
			// as long. Empty pairs are skipped silently, while half-empty or unparsable pairs are
			// reported with their 1-based pair number.
			for (var i = 0; i < properties.Count; ++i)
			{
				var name = properties[i];
				if (string.IsNullOrEmpty(name))
				{
					if (!string.IsNullOrEmpty(valueStrs[i]))
					{
						ec.Add(string.Format("Error with row {0}, with pair {1}: missing name for value {2}", titleName, i + 1, valueStrs[i]));
					}
					continue;
				}
				
				var valueStr = valueStrs[i];
				if (string.IsNullOrEmpty(valueStr))
				{
					ec.Add(string.Format("Error with row {0}, with pair {1}: missing value for name {2}", titleName, i + 1, name));
					continue;
				}
				double value;
				if (!double.TryParse(valueStr, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out value))
				{
					ec.Add(string.Format("Error with row {0}, with pair {1}: unable to read value {2} for name {3}", titleName, i + 1, valueStr, name));
					continue;
				}

				var output = new List<double>();
				output.Add(value);
				// Row "Duke" with property "Attack" yields a one-element progression named
				// "DukeAttackProgression".
				var progressionName = titleName + name + "Progression";
				var progression = new TableProgression<double>(DataID.GetOrCreate(progressionName), output);
				try
				{
					// A property repeated in one row, including the title and owner groups naming
					// the same property, produces the same ID, so Add throws and the duplicate is
					// reported.
					Progressions.Add(progression.DID, progression);
				}
				catch(Exception)
				{
					ec.Add(string.Format("{0}: Duplicate property [{1}])", titleName, name));
				}
			}
		}

		public void Verify(ErrorCollector ec)
		{
		}
		#endregion

		#region IStaticDataTable implementation
		public IEnumerable<DataID> GetIDs()
		{
			IList<DataID> ids = new List<DataID>();
			foreach(var entry in Progressions)
			{
				// DataIDs are recovered from the stored numeric keys through the current
				// DataIDService.
				ids.Add(DataIDService.Current.GetDataIDByID(entry.Key));
			}
			return ids;
		}
		#endregion
	}

}
