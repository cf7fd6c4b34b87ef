/*
 * Describes a requirement on another static data object at a given level, read from paired
 * worksheet columns and later checked against a table. ReadFromExcelWorksheet builds instances
 * from matching prerequisite and level columns and logs problems to an ErrorCollector. Verify
 * looks the prerequisite up and hands it to VerifyInternal, which subclasses extend with extra
 * checks. Only DID and Level are JSON-serialized.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace GameShared
{
    [JsonObject(MemberSerialization.OptIn)]
    public class LeveledRequirement<_Type, _Table> where _Type : StaticDataObject, new() where _Table : StaticDataObjectTable<_Type>
    {
        [JsonProperty]
        public DataID DID { get; private set; }

        [JsonProperty]
        public int Level { get; private set; }

        public LeveledRequirement() { }

        public static IList<T> ReadFromExcelWorksheet<T>(string prerequisitePattern, string levelPattern, WorksheetReader reader,
            ErrorCollector ec) where T : LeveledRequirement<_Type, _Table>, new()
        {
            List<string> requiredCols = reader.GetCollection(prerequisitePattern, false);
            List<string> levelCols = reader.GetCollection(levelPattern, false);
            // Columns are paired by position, so unequal counts give up on the whole sheet and
            // return an empty list.
            if (requiredCols.Count != levelCols.Count)
            {
                ec.Add(string.Format("Paired column mismatch: found {0} column(s) matching \"{1}\", {2} column(s) matching \"{3}\"", requiredCols.Count, prerequisitePattern, levelCols.Count, levelPattern));
                return new List<T>();
            }
            List<T> leveledReqs = new List<T>(requiredCols.Count);
            for (int i = 0; i < requiredCols.Count; ++i)
            {
                // A blank pair is skipped quietly, while a half-filled pair is reported and
                // skipped.
                if (string.IsNullOrEmpty(requiredCols[i]))
                {
                    if (!string.IsNullOrEmpty(levelCols[i])) { ec.Add(string.Format("Found level {0} with no matching prerequisite", levelCols[i])); }
                    continue;
                }
                else if (string.IsNullOrEmpty(levelCols[i])) { ec.Add(string.Format("Found prerequisite {0} with no matching level", requiredCols[i])); continue; }
                int level;
                // Example: a level cell of "3" yields Level 3, while "three" is reported and the
                // pair is dropped.
                if (!int.TryParse(levelCols[i], out level)) { ec.Add(string.Format("Failed to parse {0} into a valid integer", levelCols[i])); continue; }
                T newReq = new T();
                newReq.DID = new DataID(requiredCols[i]);
                newReq.Level = level;
                leveledReqs.Add(newReq);
            }
            return leveledReqs;
        }

        public virtual void Verify(_Type currentObject, _Table parentTable, ErrorCollector ec)
        {
            if (!DID.IsValid())
            {
                ec.Add("Invalid prerequisite specified!");
                return;
            }
            // When no table is passed in, the one from StaticDataProvider is used.
            if (parentTable == null)
            {
                parentTable = StaticDataProvider.Get<_Table>();
            }
            var prerequisite = parentTable.Get(DID);
            if (prerequisite == null)
            {
                ec.Add(string.Format("{0} is not a valid {1}!", DID.Name, typeof(_Type).Name));
                return;
            }

            VerifyInternal(currentObject, parentTable, prerequisite, ec);
        }

        protected virtual void VerifyInternal(_Type currentObject, _Table parentTable, _Type prerequisite, ErrorCollector ec)
        {
            // Only the positive-level rule lives here; ResearchRequirement calls this base check
            // before adding its own.
            if (Level <= 0) { ec.Add(string.Format("Prerequisite Level must be > 0, but is instead {0}", Level)); }
        }
    }
}
