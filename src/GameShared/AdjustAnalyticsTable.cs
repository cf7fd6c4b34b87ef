/*
 * Maps analytic event names to per-platform Adjust keys and to optional conditions read from a
 * spreadsheet row. Each row object gets two parallel lists from numbered condition-type and
 * condition-value columns. ReadFromExcelWorksheet pairs them by index into EventConditions, the
 * form written to JSON. The table returns every row that shares an event name.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Turbine;

namespace GameShared
{
    [JsonObject(MemberSerialization.OptIn)]
    public class AdjustAnalyticObject : StaticDataObject
    {
        [JsonProperty("Analytic Event Name")]
        [WorksheetField("Analytic Event Name")]
        public string EventName { get; private set; }

        [JsonProperty("Adjust iOS Key")]
        [WorksheetField("Adjust iOS Key")]
        public string iOSKey { get; private set; }

        [JsonProperty("Adjust Android Key")]
        [WorksheetField("Adjust Android Key")]
        public string AndroidKey { get; private set; }

        [JsonProperty]
        [WorksheetField(null)]
        public bool Enabled { get; private set; }

        [JsonProperty("Event Conditions")]
        public Dictionary<string, string> EventConditions = new Dictionary<string, string>();

        /// <summary>
        /// Filled from every column whose header matches the numbered pattern. Entry i pairs with
        /// entry i of optionalConditionValue.
        /// </summary>
        [WorksheetField(@"{{Optional Condition Type \d+}}")]
        private List<string> optionalConditionType = null;

        [WorksheetField(@"{{Optional Condition Value \d+}}")]
        private List<string> optionalConditionValue = null;

        /// <summary>
        /// Runs the base read first so both lists are filled, then replaces EventConditions with a
        /// dictionary built from them.
        /// </summary>
        public override void ReadFromExcelWorksheet(WorksheetReader reader, ErrorCollector ec)
        {
            base.ReadFromExcelWorksheet(reader, ec);

            //build a dictionary of the conditions needed to be met before counting the event
            EventConditions = new Dictionary<string, string>(optionalConditionType.Count);
            for (int currConditionIndex = 0; currConditionIndex < optionalConditionType.Count; ++currConditionIndex)
            {
                // Null and empty types both become the empty string, so a blank type cell skips
                // its pair whatever its value cell holds.
                string dictionaryKey = string.IsNullOrEmpty(optionalConditionType[currConditionIndex]) ? string.Empty : optionalConditionType[currConditionIndex];

                if (string.IsNullOrEmpty(dictionaryKey)) continue;

                // Indexes the value list with the type list's index, so the value list must be at
                // least as long as the type list.
                string dictionaryValue = string.IsNullOrEmpty(optionalConditionValue[currConditionIndex]) ? string.Empty : optionalConditionValue[currConditionIndex];

                if (string.IsNullOrEmpty(dictionaryValue))
                {
                    // A type without a value records an error and returns, so pairs after it are
                    // not added for this row.
                    ec.Add(string.Format("You have a key: {0} but the pair has no value!", dictionaryKey));
                    return;
                }

                // Add throws if two type columns carry the same text.
                EventConditions.Add(dictionaryKey, dictionaryValue);
            }
        }
    }

	[JsonObject(MemberSerialization.OptIn), ExcludeFromDataIDRemovalValidation]
	public class AdjustAnalyticsTable : StaticDataObjectTable<AdjustAnalyticObject>
	{
		/// <summary>
		/// Compares names with ordinal string equality. Returns null rather than an empty list when
		/// nothing matches, so callers must check for null.
		/// </summary>
		public List<AdjustAnalyticObject> GetKey(string analyticEvent)
		{
			var returnObjects = new List<AdjustAnalyticObject>();
        
			foreach (var existingObject in Values)
			{
				if (analyticEvent == existingObject.EventName)
				{
					returnObjects.Add(existingObject);
				}
			}
			return returnObjects.Count == 0 ? null : returnObjects;
		}
	}
}
