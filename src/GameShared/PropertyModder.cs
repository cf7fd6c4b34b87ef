/*
 * Pairs properties with the progressions that modify them, read from numbered PropMod Property and
 * PropMod Progression columns matched by position. ReadFromExcelWorksheet builds the PropMods
 * list, and Verify checks that each property exists in PropertyTable. Exclude reports an object
 * with no pairs as excluded.
 */
using Newtonsoft.Json;
using Turbine;
using System.Collections.Generic;

namespace GameShared
{
    [JsonObject(MemberSerialization.OptOut)]
    [WorksheetOptionalExtraHeaders(new string[] { PROP_MOD_PROPERTIES, PROP_MOD_PROGRESSIONS })]
    public class PropertyModder : StaticDataObject
    {
        public PropertyModder()
        {
            PropMods = new List<PropertyModderEntry>();
        }

        [JsonProperty]
        public List<PropertyModderEntry> PropMods { get; set; }
        // Header patterns; the nth property column pairs with the nth progression column.
        private const string PROP_MOD_PROPERTIES = @"{{PropMod Property \d+}}";
        private const string PROP_MOD_PROGRESSIONS = @"{{PropMod Progression \d+}}";

        public override void Verify(ErrorCollector ec)
        {
            base.Verify(ec);

            var progTable = StaticDataProvider.Get<ProgressionTable>();
            var propTable = StaticDataProvider.Get<PropertyTable>();

            //VERIFY
            for (int i = 0; i < PropMods.Count; i++)
            {
                var pair = PropMods[i];

                // Only the property side of each pair is checked; errors number entries from 1.
                if (propTable.Get(pair.Property) == null)
                {
                    ec.Add(string.Format("Invalid property {0}: {1}", i + 1, pair.Property.Name));
                    continue;
                }
            }
        }


        public override bool Exclude()
        {
            // No pairs means excluded, which includes the case where reading stopped on a count
            // mismatch.
            if (PropMods.Count == 0)
                return true;

            return base.Exclude();
        }

        public override void ReadFromExcelWorksheet(WorksheetReader reader, ErrorCollector ec)
        {
            base.ReadFromExcelWorksheet(reader, ec);

            List<string> props = reader.GetCollection(PROP_MOD_PROPERTIES);
            List<string> progressions = reader.GetCollection(PROP_MOD_PROGRESSIONS);

            int propModCount = props.Count;

            // On a count mismatch nothing is paired, and PropMods keeps its previous contents,
            // which are empty for a new object.
            if (progressions.Count != propModCount)
            {
                ec.Add(string.Format("Mismatched PropMod Progressions and PropMod Properties! {0} progressions and {1} properties.", progressions.Count, props.Count));
                return;
            }


            PropMods = new List<PropertyModderEntry>(propModCount);

            for (int i = 0; i < propModCount; i++)
            {
                var prop = props[i];
                var progression = progressions[i];
                // A pair with both cells empty is skipped silently. If only one side is empty, an
                // error is added and that pair is dropped, e.g. a property cell that is set with
                // an empty progression cell.
                if (prop == null)
                {
                    if (progression == null)
                        continue;

                    ec.Add(string.Format("not found property to match progression {0}", progression));
                    continue;
                }
                if (progression == null)
                {
                    ec.Add(string.Format("not found progression to match property {0}", prop));
                    continue;
                }


                var entry = new PropertyModderEntry(DataID.GetOrCreate(prop), DataID.GetOrCreate(progression));
                PropMods.Add(entry);
            }
        }
    }

}
