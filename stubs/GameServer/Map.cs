// Stands in for the game's servers: the map service. The map holds the players' homes (each player's stored
// map v1/home/{id}), the camps their marches set up (Marches.cs), and the world's own nodes (monster camps,
// resource nodes, seats of power), placed by the data file Data/MapNodes.json ([{"node_def": "<row name>", "level",
// "location": {x, y, w, h}}, ...], the row in MonstersTable, ResourcesSharedDataTable or SeatOfPowerTable). A node
// search (v1/map/{map}/node?x&y&w&h) answers the nodes overlapping the area with their owners' metadata; the grid
// the client searches in is v1/static/clientgridsize.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GameShared;
using Newtonsoft.Json.Linq;

namespace StandIns
{
    internal sealed partial class Services
    {
        private const long FirstWorldNodeId = 1000000;
        private static readonly JObject ClientGridSize = new JObject { ["x"] = 15, ["y"] = 20, ["max_width"] = 60, ["max_height"] = 80 };
        private static readonly Lazy<List<JObject>> WorldNodes = new Lazy<List<JObject>>(ReadWorldNodes);

        private Reply Map(Player player, string method, string path, System.Collections.Specialized.NameValueCollection query)
        {
            if (method == "GET" && path == "v1/static/clientgridsize")
            {
                return Reply.Json(ClientGridSize);
            }
            string[] parts = path.Split('/');
            if (method == "GET" && parts.Length == 4 && parts[0] == "v1" && parts[1] == "map" && parts[3] == "node")
            {
                int x = int.Parse(query["x"] ?? "0"), y = int.Parse(query["y"] ?? "0"), w = int.Parse(query["w"] ?? "0"), h = int.Parse(query["h"] ?? "0");
                List<JObject> nodes = this.MapNodes().Where(n => Overlaps((JObject)n["location"], x, y, w, h)).ToList();
                return Reply.Json(new JObject
                {
                    ["nodes"] = new JArray(nodes),
                    ["metadata"] = this.Metadata(nodes.Select(n => (string)n["owner_id"]).Where(o => o != null).Select(Guid.Parse)),
                });
            }
            return null;
        }

        /// <summary>Every node on the map: the players' homes and camps, and the world's nodes.</summary>
        private IEnumerable<JObject> MapNodes()
        {
            IEnumerable<JObject> homes = this.accounts.Players.Values.Select(this.HomeNode).Where(h => h != null).ToList();
            return homes.Concat(this.Camps()).Concat(WorldNodes.Value.Select(n => (JObject)n.DeepClone()));
        }

        /// <summary>The node with the id, or null.</summary>
        private JObject MapNode(long id) => this.MapNodes().FirstOrDefault(n => (long)n["node_id"] == id);

        private static bool Overlaps(JObject location, int x, int y, int w, int h)
        {
            int nx = (int)location["x"], ny = (int)location["y"], nw = (int?)location["w"] ?? 1, nh = (int?)location["h"] ?? 1;
            return nx < x + w && x < nx + nw && ny < y + h && y < ny + nh;
        }

        private static List<JObject> ReadWorldNodes()
        {
            string file = Path.Combine(AppContext.BaseDirectory, "Data", "MapNodes.json");
            var nodes = new List<JObject>();
            if (!File.Exists(file))
            {
                return nodes;
            }
            long id = FirstWorldNodeId;
            foreach (JObject row in JArray.Parse(File.ReadAllText(file)))
            {
                var node = (JObject)row.DeepClone();
                node["node_id"] = id++;
                node["node_def"] = DataID.GetOrCreate((string)row["node_def"]).ID;
                nodes.Add(node);
            }
            return nodes;
        }

        /// <summary>The metadata of the owners named: {owners: {id: {namespaces: {player, allegiance, home, sop}}}}.</summary>
        private JObject Metadata(IEnumerable<Guid> owners)
        {
            var result = new JObject();
            foreach (Guid id in owners.Distinct())
            {
                Player owner;
                if (this.accounts.Players.TryGetValue(id, out owner))
                {
                    result[id.ToString()] = new JObject { ["namespaces"] = this.Namespaces(owner) };
                }
            }
            return new JObject { ["owners"] = result };
        }

        /// <summary>A player's metadata namespaces as the client reads them (GameShared.Player.PlayerMetadata).</summary>
        private JObject Namespaces(Player player)
        {
            Guid? leader = this.AllegianceLeader(player.Id);
            Player leading;
            JToken leaderInfo = null;
            if (leader != null && this.accounts.Players.TryGetValue(leader.Value, out leading))
            {
                lock (leading.Lock) leading.Documents.TryGetValue("game-player-info:info", out leaderInfo);
            }
            JToken info, home;
            lock (player.Lock)
            {
                player.Documents.TryGetValue("game-player-info:info", out info);
                player.Documents.TryGetValue($"map:v1/home/{player.Id}", out home);
                return new JObject
                {
                    ["player"] = new JObject { ["name"] = info?["name"], ["avatar"] = info?["avatar"], ["banner"] = info?["banner"] },
                    ["allegiance"] = new JObject { ["tag"] = (leaderInfo ?? info)?["allegiance_tag"], ["leader_id"] = leader, ["banner"] = (leaderInfo ?? info)?["banner"] },
                    ["home"] = new JObject { ["level"] = home?["home"]?["level"] ?? 1 },
                    ["sop"] = new JObject(),
                };
            }
        }
    }
}
