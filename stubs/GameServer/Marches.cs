// Stands in for the game's servers: the march, march-validation and scouting services (marches and rallies). A march
// (POST march-validation v1/player/{p}/march) takes its loadout out of the player's army bag and goes from the home to
// its destination (a node, or a tile) at its march type's BaseMarchSpeed (MarchTypeTable rows marchData_<type>, tiles
// a second): MARCHING, then at the destination WAITING (camp, gathering, reinforce, sop-occupy: a camp is a
// player_camp node on the map) or straight back (RETURNING), then COMPLETE, when its troops are back in the army bag.
// A recall (PATCH march v1/owner/{p}/march/{id}) turns it home. A rally (POST .../rally) waits its wait_time_seconds
// (RALLY_WAIT) for marches that join it (PATCH march-validation v1/rally/{id}: they march to the rally owner's home and
// wait there), then marches; its joined marches go home when it is back. Every change is a march_change event on the
// owner's player feed and on its map feed; a march aimed at another player's home is a march_incoming event on that
// player's feed and is listed by scouting v1/player/{p}/incoming; rallies publish rally_create, rally_engage and
// rally_destroy on the persistent rally feed, rally_join and rally_leave on the non-persistent one, of each member of the
// rally owner's allegiance and each player marching in the rally (a player's rally model holds only the rallies it
// heard created).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace StandIns
{
    internal sealed partial class Services
    {
        private const int RallySlots = 4;
        private const long FirstCampNodeId = 500000;
        private static readonly HashSet<string> StayingMarchTypes = new HashSet<string> { "camp", "gathering", "reinforce", "sop-occupy", "join-rally" };

        /// <summary>One march: its owner, its answer (MarchResponseObject) and its loadout.</summary>
        private sealed class March
        {
            public Player Owner;
            public JObject Json;
            public JArray Loadout;
            public double TravelSeconds;
            public DateTime? Next;
            public long Id => (long)this.Json["id"];
            public string State => (string)this.Json["state"];
            public string Type => (string)this.Json["march_type"];
            public long RallyId => (long?)this.Json["rally_march_id"] ?? 0;
        }

        private readonly object marchLock = new object();
        private readonly Dictionary<long, March> marches = new Dictionary<long, March>();
        private long lastMarchId;
        private Timer marchClock;

        private Reply Marches(Player player, string service, string method, string path, JToken json)
        {
            string[] parts = path.Split('/');
            lock (this.marchLock)
            {
                this.AdvanceMarches();
                if (service == "march-validation" && method == "POST" && parts.Length == 4 && parts[1] == "player" && parts[2] == player.Id.ToString()
                    && (parts[3] == "march" || parts[3] == "rally"))
                {
                    return this.CreateMarch(player, json as JObject ?? new JObject(), parts[3] == "rally", null);
                }
                if (service == "march-validation" && parts.Length == 3 && parts[1] == "rally" && long.TryParse(parts[2], out long rallyId))
                {
                    March rally;
                    if (!this.marches.TryGetValue(rallyId, out rally) || (int?)rally.Json["max_rally_slots"] == null)
                    {
                        return Reply.Problem(404, "Not Found", $"No rally {rallyId}.", "ERROR_MARCH_NOT_FOUND");
                    }
                    return method == "PATCH" ? this.CreateMarch(player, json as JObject ?? new JObject(), false, rally) : method == "GET" ? Reply.Json(this.MarchesAnswer(this.RallyMarches(rally), true)) : null;
                }
                if (service == "march" && method == "GET" && parts.Length == 4 && parts[1] == "owner" && parts[3] == "march")
                {
                    return Reply.Json(this.MarchesAnswer(this.marches.Values.Where(m => m.Owner.Id.ToString() == parts[2]), false));
                }
                if (service == "march" && method == "GET" && parts.Length == 3 && parts[1] == "march" && long.TryParse(parts[2], out long id))
                {
                    March march;
                    return this.marches.TryGetValue(id, out march) ? Reply.Json(this.MarchesAnswer(new[] { march }, true))
                        : Reply.Problem(404, "Not Found", $"No march {id}.", "ERROR_MARCH_NOT_FOUND");
                }
                if (service == "march" && method == "GET" && path == "v1/march")
                {
                    return Reply.Json(this.MarchesAnswer(this.marches.Values, false));
                }
                if (service == "march" && method == "PATCH" && parts.Length == 5 && parts[1] == "owner" && parts[2] == player.Id.ToString() && long.TryParse(parts[4], out long recalled))
                {
                    March march;
                    if (!this.marches.TryGetValue(recalled, out march) || march.Owner != player)
                    {
                        return Reply.Problem(404, "Not Found", $"No march {recalled}.", "ERROR_MARCH_NOT_FOUND");
                    }
                    this.Recall(march);
                    return Reply.Json(march.Json.DeepClone());
                }
                if (service == "march" && method == "POST" && parts.Length == 5 && parts[1] == "march" && parts[3] == "kick"
                    && long.TryParse(parts[2], out long kickFrom) && long.TryParse(parts[4], out long kicked))
                {
                    March march;
                    if (!this.marches.TryGetValue(kicked, out march) || march.RallyId != kickFrom || this.marches[kickFrom].Owner != player)
                    {
                        return Reply.Problem(404, "Not Found", $"No march {kicked} in rally {kickFrom}.", "ERROR_MARCH_NOT_FOUND");
                    }
                    this.Recall(march);
                    return Reply.Json(new JObject());
                }
                if (service == "scouting" && method == "GET" && path == $"v1/player/{player.Id}/incoming")
                {
                    List<March> incoming = this.marches.Values.Where(m => m.State == "MARCHING" && this.HomeOwner((long?)m.Json["destination_node_id"]) == player).ToList();
                    return Reply.Json(new JObject
                    {
                        ["marches"] = new JArray(incoming.Select(m => m.Json.DeepClone())),
                        ["metadata"] = incoming.Count > 0 ? new JObject { ["player"] = this.Namespaces(incoming[0].Owner)["player"], ["allegiance"] = this.Namespaces(incoming[0].Owner)["allegiance"] } : null,
                    });
                }
            }
            return null;
        }

        /// <summary>A new march, rally (<paramref name="rally"/>) or march joining the rally <paramref name="joining"/>.</summary>
        private Reply CreateMarch(Player player, JObject request, bool rally, March joining)
        {
            string type = (string)request["march_type"] ?? (joining != null ? "join-rally" : null);
            JObject home = this.HomeNode(player);
            if (type == null || home == null)
            {
                return Reply.Problem(400, "Bad Request", "A march needs a type and a home to leave from.", "ERROR_INVALID_MARCH");
            }
            JObject destination;
            long? destinationNode = (long?)request["destination_node_id"];
            if (joining != null)
            {
                JObject rallyHome = this.HomeNode(joining.Owner);
                destination = (JObject)rallyHome["location"].DeepClone();
                destinationNode = (long)rallyHome["node_id"];
            }
            else if (destinationNode != null)
            {
                JObject node = this.MapNode(destinationNode.Value);
                if (node == null)
                {
                    return Reply.Problem(400, "Bad Request", $"No node {destinationNode}.", "ERROR_INVALID_DESTINATION");
                }
                destination = (JObject)node["location"].DeepClone();
            }
            else if (request["destination"] is JObject tile)
            {
                destination = new JObject { ["x"] = tile["x"], ["y"] = tile["y"], ["w"] = 1, ["h"] = 1 };
            }
            else
            {
                return Reply.Problem(400, "Bad Request", "A march needs a destination.", "ERROR_INVALID_DESTINATION");
            }
            if (rally && this.marches.Values.Any(m => m.Owner == player && (int?)m.Json["max_rally_slots"] != null))
            {
                return Reply.Problem(400, "Bad Request", "The player already leads a rally.", "ERROR_OVER_MARCH_LIMIT");
            }
            if (joining != null && (joining.State != "RALLY_WAIT" || (int)joining.Json["used_rally_slots"] >= RallySlots))
            {
                return Reply.Problem(400, "Bad Request", "The rally takes no more marches.", "ERROR_OVER_MARCH_LIMIT");
            }

            // The loadout leaves the army bag.
            var loadout = (JArray)(request["loadout"] ?? new JArray()).DeepClone();
            var changed = new List<(string, JObject)>();
            lock (player.Lock)
            {
                List<JObject> army = this.inventory.Bag(player, "army");
                foreach (JToken troop in loadout)
                {
                    JObject held = army.FirstOrDefault(i => (long)i["item_def"] == (long)troop["troop_def"]);
                    if ((long)troop["quantity"] > ((long?)held?["quantity"] ?? 0))
                    {
                        return Reply.Problem(403, "Forbidden", "The army lacks the troops.", "ERROR_NOT_ENOUGH_TROOPS");
                    }
                }
                foreach (JToken troop in loadout)
                {
                    JObject held = army.First(i => (long)i["item_def"] == (long)troop["troop_def"]);
                    held["quantity"] = (long)held["quantity"] - (long)troop["quantity"];
                    changed.Add(("army", (long)held["quantity"] == 0 ? this.inventory.Remove(player, "army", held) : held));
                }
            }

            DateTime now = DateTime.UtcNow;
            JObject origin = (JObject)home["location"].DeepClone();
            double speed = (double?)Inventory.Row("MarchTypeTable", GameShared.DataID.GetID("marchData_" + type))?["BaseMarchSpeed"] ?? 1;
            double dx = (double)destination["x"] - (double)origin["x"], dy = (double)destination["y"] - (double)origin["y"];
            var march = new March
            {
                Owner = player,
                Loadout = loadout,
                TravelSeconds = Math.Max(1, Math.Sqrt(dx * dx + dy * dy) / speed),
                Json = new JObject
                {
                    ["id"] = ++this.lastMarchId,
                    ["created"] = now,
                    ["owner_id"] = player.Id,
                    ["owner_type"] = "player",
                    ["speed"] = speed,
                    ["march_type"] = type,
                    ["map_id"] = MapId.ToString(),
                    ["origin"] = origin,
                    ["destination"] = destination,
                    ["origin_node_id"] = home["node_id"],
                    ["destination_node_id"] = destinationNode,
                    ["marker_def"] = request["marker_def"] ?? 0,
                },
            };
            if (rally)
            {
                march.Json["max_rally_slots"] = RallySlots;
                march.Json["used_rally_slots"] = 0;
                this.ChangeMarch(march, "RALLY_WAIT", now.AddSeconds((int?)request["wait_time_seconds"] ?? 0));
            }
            else
            {
                if (joining != null)
                {
                    march.Json["rally_march_id"] = joining.Id;
                    joining.Json["used_rally_slots"] = (int)joining.Json["used_rally_slots"] + 1;
                }
                this.ChangeMarch(march, "MARCHING", now.AddSeconds(march.TravelSeconds));
            }
            this.marches[march.Id] = march;
            this.marchClock ??= new Timer(_ => { lock (this.marchLock) this.AdvanceMarches(); }, null, 500, 500);

            if (rally)
            {
                this.PublishRally(march, "persistent", "rally_create");
            }
            if (joining != null)
            {
                this.PublishRally(joining, "nonpersistent", "rally_join");
            }
            Player target = this.HomeOwner(destinationNode);
            if (target != null && target != player)
            {
                this.feed.PublishToPlayer(target.Id, "march", new JObject
                {
                    ["type"] = "march_incoming",
                    ["march_type"] = type,
                    ["march_id"] = march.Id,
                    ["map_id"] = MapId,
                    ["owner_id"] = player.Id,
                    ["target"] = new JObject { ["location"] = destination.DeepClone(), ["node_id"] = destinationNode },
                    ["timestamp"] = now,
                    ["metadata"] = this.Namespaces(player),
                });
            }
            return Reply.Json(new JObject { ["inventory"] = this.inventory.Answer(player, changed), ["march"] = march.Json.DeepClone() });
        }

        /// <summary>Turns a march home: the way it came, or the whole way from where it waits.</summary>
        private void Recall(March march)
        {
            DateTime now = DateTime.UtcNow;
            switch (march.State)
            {
                case "MARCHING":
                    this.ChangeMarch(march, "RETURNING", now + (now - (DateTime)march.Json["last_state_change"]));
                    break;
                case "WAITING":
                    this.ChangeMarch(march, "RETURNING", now.AddSeconds(march.TravelSeconds));
                    break;
                case "RALLY_WAIT":
                    this.ChangeMarch(march, "RETURNING", now);
                    break;
                default:
                    return;
            }
            if (march.RallyId != 0 && this.marches.TryGetValue(march.RallyId, out March rally))
            {
                rally.Json["used_rally_slots"] = (int)rally.Json["used_rally_slots"] - 1;
                this.PublishRally(rally, "nonpersistent", "rally_leave");
            }
        }

        /// <summary>Moves every march whose time has come to its next state.</summary>
        private void AdvanceMarches()
        {
            DateTime now = DateTime.UtcNow;
            foreach (March march in this.marches.Values.Where(m => m.Next <= now).OrderBy(m => m.Next).ToList())
            {
                DateTime at = march.Next.Value;
                switch (march.State)
                {
                    case "RALLY_WAIT":
                        this.ChangeMarch(march, "MARCHING", at.AddSeconds(march.TravelSeconds));
                        this.PublishRally(march, "persistent", "rally_engage");
                        break;
                    case "MARCHING":
                        if (StayingMarchTypes.Contains(march.Type)) this.ChangeMarch(march, "WAITING", null);
                        else this.ChangeMarch(march, "RETURNING", at.AddSeconds(march.TravelSeconds));
                        break;
                    case "RETURNING":
                        this.ChangeMarch(march, "COMPLETE", null);
                        this.marches.Remove(march.Id);
                        this.ReturnTroops(march);
                        if ((int?)march.Json["max_rally_slots"] != null)
                        {
                            foreach (March joined in this.RallyMarches(march).Where(m => m != march))
                            {
                                this.Recall(joined);
                            }
                            this.PublishRally(march, "persistent", "rally_destroy");
                        }
                        break;
                }
            }
        }

        private void ChangeMarch(March march, string state, DateTime? next)
        {
            march.Json["state"] = state;
            march.Json["last_state_change"] = DateTime.UtcNow;
            march.Next = next;
            if (next != null) march.Json["next_state_change"] = next.Value; else march.Json.Remove("next_state_change");
            var change = new JObject { ["type"] = "march_change", ["march_id"] = march.Id, ["state"] = state };
            this.feed.PublishToPlayer(march.Owner.Id, "march", change);
            this.feed.Publish($"map:v1/owner/{march.Owner.Id}/subscription", "march", (JObject)change.DeepClone());
            if (march.Type == "camp")
            {
                this.feed.Publish($"map:v1/owner/{march.Owner.Id}/subscription", "node", new JObject { ["type"] = "map_changenode", ["node_id"] = FirstCampNodeId + march.Id });
            }
        }

        private void ReturnTroops(March march)
        {
            foreach (JToken troop in march.Loadout)
            {
                lock (march.Owner.Lock)
                {
                    JObject held = this.inventory.Bag(march.Owner, "army").FirstOrDefault(i => (long)i["item_def"] == (long)troop["troop_def"]);
                    if (held != null) held["quantity"] = (long)held["quantity"] + (long)troop["quantity"];
                    else this.inventory.Add(march.Owner, "army", GameShared.DataIDService.Current.GetDataIDByID((long)troop["troop_def"]).Name, (long)troop["quantity"]);
                }
            }
        }

        /// <summary>The rally's own march and the marches that joined it.</summary>
        private IEnumerable<March> RallyMarches(March rally) =>
            new[] { rally }.Concat(this.marches.Values.Where(m => m.RallyId == rally.Id));

        private void PublishRally(March rally, string channel, string type)
        {
            foreach (Guid member in this.AllegianceMembers(rally.Owner.Id).Concat(this.RallyMarches(rally).Select(m => m.Owner.Id)).Distinct())
            {
                this.feed.Publish($"rally:v1/player/{member}/subscription/{channel}", "rally", new JObject { ["type"] = type, ["march_id"] = rally.Id });
            }
        }

        /// <summary>The marches' answer: {marches, troops: {owner: loadout}, metadata}.</summary>
        private JObject MarchesAnswer(IEnumerable<March> list, bool troops)
        {
            List<March> all = list.ToList();
            var answer = new JObject
            {
                ["marches"] = new JArray(all.Select(m => m.Json.DeepClone())),
                ["metadata"] = this.Metadata(all.Select(m => m.Owner.Id)),
            };
            if (troops)
            {
                answer["troops"] = new JObject(all.GroupBy(m => m.Owner.Id).Select(g => new JProperty(g.Key.ToString(), new JArray(g.SelectMany(m => m.Loadout).Select(t => t.DeepClone())))));
            }
            return answer;
        }

        /// <summary>The camps the players' waiting camp marches hold, as map nodes.</summary>
        private IEnumerable<JObject> Camps()
        {
            lock (this.marchLock)
            {
                return this.marches.Values.Where(m => m.Type == "camp" && m.State == "WAITING").Select(m => new JObject
                {
                    ["node_id"] = FirstCampNodeId + m.Id,
                    ["node_def"] = GameShared.ReservedDataID.PlayerCamp.ID,
                    ["owner_id"] = m.Owner.Id,
                    ["level"] = 1,
                    ["location"] = m.Json["destination"].DeepClone(),
                }).ToList();
            }
        }

        private JObject HomeNode(Player player)
        {
            lock (player.Lock)
            {
                return player.Documents.TryGetValue($"map:v1/home/{player.Id}", out JToken home) ? home["home"]?.DeepClone() as JObject : null;
            }
        }

        /// <summary>The player whose home is the node, or null.</summary>
        private Player HomeOwner(long? nodeId) =>
            nodeId == null ? null : this.accounts.Players.Values.FirstOrDefault(p => (long?)this.HomeNode(p)?["node_id"] == nodeId);
    }
}
