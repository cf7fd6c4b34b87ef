// Stands in for the game's servers: the REST services under /svc/{environment key}/ (the keys the buildmap names).
// Every call but login and log upload needs a session token (Authorization: <JWT>). Answers come from what the server
// stored per player in memory: the player's game record is made at instantiation (POST auth v1/player/instantiate)
// with its map home (map v1/home/{id}, moved by teleport /v1/owner/{id}/home: POST a new home, PUT to a location);
// the service families are served by their own files (Profile.cs: game-player-info; Map.cs; Marches.cs: march,
// march-validation, scouting; Teleport.cs; SeatsOfPower.cs; Allegiance.cs; Chat.cs; Properties.cs: property-cache;
// Support.cs: supportticket; Logs.cs: logupload, which the client sends to /v1/log); subscriptions (command_id and
// categories in the body or the query)
// are acknowledged over the feed websocket; any other PUT/POST body is kept under its path (with the player the path
// names, else the caller) and returned by the next GET of that path, a DELETE removes it. A GET of something never
// stored answers the empty record of its kind. The city's jobs
// (buildings, research, troops, healing, crafting, items, harvest, quests and daily rewards, the stores) are answered
// from the player's inventory by their service family's file (Buildings.cs, Research.cs, ...).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using GameShared;
using Newtonsoft.Json.Linq;

namespace StandIns
{
    internal sealed partial class Services
    {
        private static readonly HashSet<string> InventoryServices = new HashSet<string> { "troop", "boost", "building", "item", "crafting", "research" };

        private const long MapId = 1;
        private readonly Inventory inventory = new Inventory();
        private readonly Buildings buildings;
        private readonly Research research;
        private readonly Troops troops;
        private readonly Healing healing;
        private readonly Crafting crafting;
        private readonly Items items;
        private readonly Harvest harvest;
        private readonly Quests quests;
        private readonly Store store;
        private readonly Accounts accounts;
        private readonly Feed feed;
        private int homes;

        public Services(Accounts accounts, Feed feed)
        {
            this.accounts = accounts;
            this.feed = feed;
            this.buildings = new Buildings(this.inventory);
            this.research = new Research(this.inventory);
            this.troops = new Troops(this.inventory);
            this.healing = new Healing(this.inventory);
            this.crafting = new Crafting(this.inventory);
            this.items = new Items(this.inventory);
            this.harvest = new Harvest(this.inventory);
            this.quests = new Quests(this.inventory);
            this.store = new Store(this.inventory, this.items);
        }

        public Reply Serve(string method, string absolutePath, System.Collections.Specialized.NameValueCollection query, string authorization, string body)
        {
            // The log upload joins its endpoint "/v1/log" to the logupload address as a URI, which replaces the
            // address's path: it arrives at the server's root.
            if (absolutePath == "/v1/log")
            {
                absolutePath = "/svc/logupload/v1/log";
            }
            string[] segments = absolutePath.TrimStart('/').Split(new[] { '/' }, 3);
            if (segments.Length < 2 || segments[0] != "svc" || !Bootstrap.ServiceKeys.Contains(segments[1]))
            {
                return null;
            }
            string service = segments[1];
            // The clients join the service address and their path as text, so "/v1/..." paths arrive as ".../svc/x//v1/...".
            string path = segments.Length > 2 ? string.Join("/", segments[2].Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries)) : "";
            JToken json = null;
            if (!string.IsNullOrWhiteSpace(body))
            {
                try { json = JToken.Parse(body); } catch (JsonException) { json = null; }
            }

            if (service == "auth" || service == "idmap")
            {
                Reply reply = this.accounts.Serve(service, method, path, authorization, json);
                if (reply != null && reply.Status == 200 && path == "v1/player/instantiate")
                {
                    this.CreateGameRecord(this.accounts.Authenticate(authorization));
                }
                return this.WithAccountData(reply, path);
            }

            if (service == "logupload") return this.LogUpload(method, path, json);

            Player player = this.accounts.Authenticate(authorization);
            if (player == null)
            {
                return Reply.Problem(401, "Unauthorized", "A valid session token is required.", "ERROR_TOKEN");
            }

            // Feed subscriptions made through a service (command_id and categories in the body or the query):
            // acknowledged over the player's feed socket. Chat subscriptions that name no category are to "chat".
            string commandId = (string)(json as JObject)?["command_id"] ?? query?["command_id"];
            Guid command;
            if (commandId != null && Guid.TryParse(commandId, out command) && (method == "PUT" || method == "POST" || method == "DELETE"))
            {
                JToken categories = (json as JObject)?["categories"] ?? (JToken)query?["categories"];
                List<string> names = categories is JArray array ? array.Select(c => (string)c).ToList()
                    : ((string)categories ?? "").Split(',').Where(c => c.Length > 0).ToList();
                if (names.Count == 0 && (service == "chat" || path.StartsWith("v1/chat/")))
                {
                    names.Add("chat");
                }
                this.feed.Subscribe(player, FeedName(service, path), names, command, method != "DELETE");
                return Reply.Json(new JObject());
            }

            Reply answer;
            if (service == "item" && method == "PATCH" && path == $"v1/player/{player.Id}/home") return this.Teleport(player, json);
            switch (service)
            {
                case "map": if ((answer = this.Map(player, method, path, query)) != null) return answer; break;
                case "march": case "march-validation": case "scouting": if ((answer = this.Marches(player, service, method, path, json)) != null) return answer; break;
                case "property-cache": if ((answer = this.Properties(player, method, path)) != null) return answer; break;
                case "seats-of-power": if ((answer = this.SeatsOfPower(method, path, query)) != null) return answer; break;
                case "allegiance": if ((answer = this.Allegiance(player, method, path, query, json)) != null) return answer; break;
                case "supportticket": if ((answer = this.Support(player, method, path, json)) != null) return answer; break;
                case "event":
                    return Reply.Json(new JObject());
                case "chat":
                    if (method == "POST")
                    {
                        return this.PostChat(player, path, json);
                    }
                    break;
                case "game-player-info":
                    return this.PlayerInfo(player, method, path, json);
                case "teleport":
                    if ((method == "POST" || method == "PUT") && path == $"v1/owner/{player.Id}/home")
                    {
                        JObject coord = (json as JObject)?["location"] as JObject;
                        this.MoveHome(player, coord == null ? ((int?)null, (int?)null) : ((int?)coord["x"], (int?)coord["y"]));
                        return Reply.Json(new JObject());
                    }
                    break;
            }

            // The city's jobs, by service family (null: not one of theirs).
            Reply job = service switch
            {
                "building" => this.buildings.Serve(player, method, path, json),
                "research" => this.research.Serve(player, method, path, json),
                "troop" => this.troops.Serve(player, method, path, json),
                "healing" => this.healing.Serve(player, method, path, json),
                "crafting" => this.crafting.Serve(player, method, path, json),
                "item" or "boost" or "stamina" => this.items.Serve(player, service, method, path, json),
                "harvest" => this.harvest.Serve(player, method, path, json),
                "quest" or "daily-reward" => this.quests.Serve(player, service, method, path, json),
                "ingamestore" or "offer" => this.store.Serve(player, service, method, path, json),
                _ => null,
            };
            if (job != null)
            {
                return job;
            }

            // The inventory GETs (InventoryMaintainers) answer the player's bags.
            string[] bags;
            if (method == "GET" && Inventory.BagsByGet.TryGetValue(path == $"v1/player/{player.Id}" ? service : service + " " + path.Split('/').Last(), out bags))
            {
                return Reply.Json(this.inventory.Answer(player, bags));
            }

            // A path naming a known player is that player's record; any other is the caller's.
            string key = service + ":" + path;
            Player owner = path.Split('/').Select(p => { Guid id; Player known; return Guid.TryParse(p, out id) && this.accounts.Players.TryGetValue(id, out known) ? known : null; })
                .FirstOrDefault(p => p != null) ?? player;
            switch (method)
            {
                case "GET":
                    JToken stored;
                    if (owner.Documents.TryGetValue(key, out stored))
                    {
                        lock (owner.Lock) return Reply.Json(stored.DeepClone());
                    }
                    if (service == "map" && path.StartsWith("v1/home/"))
                    {
                        return Reply.Problem(404, "Not Found", "The player has no home on the map.", "ERROR_OWNER_MAP_NOT_FOUND");
                    }
                    return Reply.Json(EmptyRecord(service, path, owner));
                case "DELETE":
                    owner.Documents.TryRemove(key, out _);
                    return Reply.Json(new JObject());
                default:
                    if (json != null) owner.Documents[key] = json;
                    return Reply.Json(json ?? new JObject());
            }
        }

        /// <summary>The game record a player gets when it is instantiated.</summary>
        private void CreateGameRecord(Player player)
        {
            if (player == null)
            {
                return;
            }
            if (!player.Documents.TryAdd("game-player-info:info", new JObject
            {
                ["name"] = "Player" + player.Id.ToString("N").Substring(0, 8),
                ["levels"] = new JObject(),
                ["pending_name"] = null,
                ["rename_tokens"] = 1,
                ["banner"] = null,
                ["avatar"] = null,
                ["portrait"] = null,
                ["lang"] = "en-US",
                ["power"] = 0,
                ["paperdoll_bag"] = new JArray(),
                ["allegiance_tag"] = null,
            }))
            {
                return;
            }
            this.MoveHome(player, (null, null));
            this.inventory.Start(player);
        }

        /// <summary>A login or instantiation answer (a session token) carries an instantiated player's account data:
        /// its whole inventory (LoginDataResponse).</summary>
        private Reply WithAccountData(Reply reply, string path)
        {
            if (reply == null || reply.Status != 200 || (path != "v1/session" && path != "v1/player/instantiate"))
            {
                return reply;
            }
            JObject answer = JObject.Parse(System.Text.Encoding.UTF8.GetString(reply.Body));
            Player player = this.accounts.Authenticate((string)answer["token"]);
            if (player == null || !player.Instantiated)
            {
                return reply;
            }
            string[] bags;
            lock (player.Lock) bags = player.Bags.Keys.ToArray();
            answer["data"] = new JObject { ["inventory_response"] = this.inventory.Answer(player, bags) };
            return Reply.Json(answer);
        }

        /// <summary>Gives the player a home on the map: at the requested tile, or the next free one.</summary>
        private void MoveHome(Player player, (int? X, int? Y) at)
        {
            int n = System.Threading.Interlocked.Increment(ref this.homes);
            int x = at.X ?? 10 + 4 * (n % 50), y = at.Y ?? 10 + 4 * (n / 50);
            lock (player.Lock)
            {
                player.Documents[$"map:v1/home/{player.Id}"] = new JObject
                {
                    ["map_id"] = MapId,
                    ["home"] = new JObject
                    {
                        ["node_id"] = n,
                        ["node_def"] = ReservedDataID.PlayerCastle.ID.ToString(),
                        ["owner_id"] = player.Id,
                        ["level"] = 1,
                        ["location"] = new JObject { ["x"] = x, ["y"] = y, ["w"] = 2, ["h"] = 2 },
                    },
                };
            }
        }

        /// <summary>The feed a subscription path stands for: a chat feed (Chat.cs), else the path's own.</summary>
        private string FeedName(string service, string path) => this.ChatFeedName(service, path) ?? service + ":" + path;

        /// <summary>What a GET of something never stored answers: the empty record of its kind.</summary>
        private static JToken EmptyRecord(string service, string path, Player player)
        {
            switch (service)
            {
                case "ripcord":
                    return new JObject { ["overrides"] = new JObject() };
                case "property-cache":
                    return new JObject { ["properties"] = new JObject(), ["expires"] = DateTime.UtcNow.AddHours(1) };
                case "quest":
                    return new JObject { ["version"] = 0, ["quests"] = new JArray() };
                case "activity-scheduler":
                    return new JObject { ["activities"] = new JArray() };
            }
            if (InventoryServices.Contains(service))
            {
                return new JObject { ["owners"] = new JObject { [player.Id.ToString()] = new JObject() } };
            }
            return new JObject();
        }
    }
}
