// Stands in for the game's servers: the property cache service. GET v1/properties/{player} answers the player's
// properties ({properties: {<property id>: value}, expires}): the base values every player has, from the data file
// Data/Properties.json ({"<property name>": value}).
using System;
using System.IO;
using GameShared;
using Newtonsoft.Json.Linq;

namespace StandIns
{
    internal sealed partial class Services
    {
        private static readonly Lazy<JObject> BaseProperties = new Lazy<JObject>(() =>
        {
            string file = Path.Combine(AppContext.BaseDirectory, "Data", "Properties.json");
            var properties = new JObject();
            if (File.Exists(file))
            {
                foreach (JProperty property in JObject.Parse(File.ReadAllText(file)).Properties())
                {
                    properties[DataID.GetOrCreate(property.Name).ID.ToString()] = property.Value;
                }
            }
            return properties;
        });

        private Reply Properties(Player player, string method, string path)
        {
            if (method == "GET" && path == $"v1/properties/{player.Id}")
            {
                return Reply.Json(new JObject { ["properties"] = BaseProperties.Value.DeepClone(), ["expires"] = DateTime.UtcNow.AddMinutes(5) });
            }
            return null;
        }
    }
}
