// Stands in for the game's static data pipeline (the tables the content servers publish): reads a table's rows from
// its data file Data/StaticData/<table type name>.json into the game's own table type, which Bootstrap then writes
// as the client reads it.
//
// A data file of a table of static data objects (StaticDataObjectTable<T>) holds its rows by their data names:
// {"<row name>": {<fields>}, ...}; each row gets its DID (the name's DataID). A data file of any other table holds
// the table as the client reads it. In both, a data id is written {"Name": "<data name>"}: its ID is the name's.
using System;
using System.Linq;
using GameShared;
using Newtonsoft.Json.Linq;

namespace StandIns
{
    internal static class StaticDataRows
    {
        public static object Read(Type tableType, string text)
        {
            JToken json = WithDataIds(JToken.Parse(text, new JsonLoadSettings { DuplicatePropertyNameHandling = DuplicatePropertyNameHandling.Error }));
            if (IsObjectTable(tableType))
            {
                var objects = new JObject();
                foreach (JProperty row in ((JObject)json).Properties())
                {
                    DataID did = DataID.GetOrCreate(row.Name);
                    var fields = (JObject)row.Value;
                    fields.AddFirst(new JProperty("DID", DataId(did)));
                    objects[did.ID.ToString()] = fields;
                }
                json = new JObject { ["Objects"] = objects };
            }
            object table = Activator.CreateInstance(tableType);
            using (var reader = json.CreateReader())
            {
                JsonUtils.IncludeDefaultsSerializer.Populate(reader, table);
            }
            return table;
        }

        private static bool IsObjectTable(Type type)
        {
            for (; type != null; type = type.BaseType)
            {
                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(StaticDataObjectTable<>))
                {
                    return true;
                }
            }
            return false;
        }

        private static JObject DataId(DataID did) => new JObject { ["ID"] = did.ID.ToString(), ["Name"] = did.Name };

        /// <summary>Gives every {"Name": "..."} object its data id.</summary>
        private static JToken WithDataIds(JToken token)
        {
            if (token is JObject obj && obj.Count == 1 && obj["Name"]?.Type == JTokenType.String)
            {
                return DataId(DataID.GetOrCreate((string)obj["Name"]));
            }
            foreach (JToken child in token.Children().ToList())
            {
                JToken value = child is JProperty property ? property.Value : child;
                JToken replaced = WithDataIds(value);
                if (replaced != value)
                {
                    value.Replace(replaced);
                }
            }
            return token;
        }
    }
}
