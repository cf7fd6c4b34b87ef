/*
 * Imports a table that maps each combat class to an ordered list of the combat classes it prefers,
 * one row per class from the Main sheet, and serializes it as Prefs. Rows are added as they are
 * read, and any failure is rethrown with the sheet and row it came from. GetIDs reports one DataID
 * per mapped class.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace GameShared.Combat
{
    [JsonObject(MemberSerialization.OptIn)]
    public class TroopDivisionPriorityTable : IWorksheetImporter, ISimpleStaticDataTable
    {
        private const string SHEET = "Main";

        private const string COMBAT_CLASS = "Combat Class";
        private const string PREFERENCES = "{{Preference.*}}";

        [JsonProperty]
        public IDictionary<CombatClass, IList<CombatClass>> Prefs;

        public TroopDivisionPriorityTable()
        {
            Prefs = new Dictionary<CombatClass, IList<CombatClass>>();
        }

        public void ImportWorksheets(IWorksheetImportManager importManager, Dictionary<string, string[,]> i_worksheets, ErrorCollector ec)
        {
            // Both column names, the class and the preference pattern, are passed to
            // WorksheetReader.Create as its required set.
            HashSet<string> requiredSheets = new HashSet<string>(new string[] { COMBAT_CLASS, PREFERENCES });
            WorksheetReader reader = WorksheetReader.Create(i_worksheets, SHEET, requiredSheets, null, false);
            try
            {
                while (reader.Advance())
                {
                    // An empty cell yields "", which Enum.Parse rejects, so the row fails through
                    // the catch below.
                    CombatClass combat = (CombatClass)Enum.Parse(typeof(CombatClass), reader.GetString(COMBAT_CLASS, ""), true);
                    IList<CombatClass> pref = reader.GetCollectionEnum<CombatClass>(PREFERENCES, false);

                    // Add throws on a repeated class. Importing twice into the same instance
                    // therefore fails on its first row.
                    Prefs.Add(combat, pref);
                }
            }
            catch (Exception e)
            {
                // Carries over only the original message, prefixed by the sheet name and row name.
                throw new Exception(String.Format("Sheet {0}, Row {1}\n{2}", reader.SheetName, reader.GetCurrentRowName(), e.Message));
            }
        }

        public void Verify(ErrorCollector ec)
        { }

        /// <summary>
        /// Builds one DataID per key from the enum name. For example, the Siege key gives
        /// DataID.GetOrCreate("Siege").
        /// </summary>
        public IEnumerable<DataID> GetIDs()
        {
            IList<DataID> ids = new List<DataID>();
            foreach (KeyValuePair<CombatClass, IList<CombatClass>> kvp in Prefs)
            {
                ids.Add(DataID.GetOrCreate(kvp.Key.ToString()));
            }

            return ids;
        }
    }
}
