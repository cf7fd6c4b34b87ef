// Stands in for the game's servers: the allegiance service (offers, pledges and the hierarchy). An offer (POST
// v1/offer/vassal/{v}/liege/{l}, body {offer_type: INVITE from the liege or PETITION from the vassal}) is kept (201)
// until the other side accepts it (PUT the same path), which pledges the vassal to the liege, or either side
// deletes it; an offer that meets the other side's offer pledges at once (204). GET v1/offer/player/{p} lists the
// player's offers, GET v1/player/{p}?vassals answers the player with its chain of lieges (and its direct vassals),
// DELETE v1/vassal/{v}/liege/{l} breaks a pledge. A liege takes up to AllegianceSlots vassals; a vassal has one
// liege. Pledges are also what the chat feeds of an allegiance are named by and who a message to the whole allegiance
// and a rally's events reach (Chat.cs, Marches.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace StandIns
{
    internal sealed partial class Services
    {
        private const int AllegianceSlots = 5;
        private static readonly TimeSpan OfferLifetime = TimeSpan.FromDays(1);
        private readonly object allegianceLock = new object();
        /// <summary>Each pledged vassal's liege.</summary>
        private readonly Dictionary<Guid, Guid> lieges = new Dictionary<Guid, Guid>();
        private readonly List<JObject> offers = new List<JObject>();

        private Reply Allegiance(Player player, string method, string path, System.Collections.Specialized.NameValueCollection query, JToken json)
        {
            string[] parts = path.Split('/');
            lock (this.allegianceLock)
            {
                Guid vassal, liege;
                if (parts.Length == 6 && parts[1] == "offer" && parts[2] == "vassal" && parts[4] == "liege"
                    && Guid.TryParse(parts[3], out vassal) && Guid.TryParse(parts[5], out liege))
                {
                    JObject offer = this.offers.FirstOrDefault(o => (Guid)o["vassal_id"] == vassal && (Guid)o["liege_id"] == liege);
                    switch (method)
                    {
                        case "POST":
                            return this.CreateOffer(player, vassal, liege, (string)json?["offer_type"]);
                        case "PUT":
                            if (offer == null || ((string)offer["type"] == "INVITE" ? vassal : liege) != player.Id)
                            {
                                return Reply.Problem(404, "Not Found", "No such offer to accept.", "ERROR_OFFER_NOT_FOUND");
                            }
                            return this.Pledge(vassal, liege) ?? Reply.Json(new JObject());
                        case "DELETE":
                            if (offer == null || (vassal != player.Id && liege != player.Id))
                            {
                                return Reply.Problem(400, "Bad Request", "No such offer.", "ERROR_OFFER_NOT_FOUND");
                            }
                            this.offers.Remove(offer);
                            return Reply.Json(new JObject());
                    }
                }
                if (method == "GET" && parts.Length == 4 && parts[1] == "offer" && parts[2] == "player" && Guid.TryParse(parts[3], out Guid id))
                {
                    this.offers.RemoveAll(o => (DateTime)o["expires"] < DateTime.UtcNow);
                    List<JObject> mine = this.offers.Where(o => (Guid)o["vassal_id"] == id || (Guid)o["liege_id"] == id)
                        .Where(o => string.IsNullOrEmpty(query["type"]) || (string)o["type"] == query["type"]).ToList();
                    return Reply.Json(new JObject
                    {
                        ["offers"] = new JArray(mine.Select(o => o.DeepClone())),
                        ["metadata"] = this.Metadata(mine.SelectMany(o => new[] { (Guid)o["vassal_id"], (Guid)o["liege_id"] })),
                    });
                }
                if (method == "DELETE" && parts.Length == 5 && parts[1] == "vassal" && parts[3] == "liege"
                    && Guid.TryParse(parts[2], out vassal) && Guid.TryParse(parts[4], out liege) && (vassal == player.Id || liege == player.Id))
                {
                    if (!this.lieges.TryGetValue(vassal, out Guid current) || current != liege)
                    {
                        return Reply.Problem(404, "Not Found", "No such pledge.", "ERROR_PLEDGE_NOT_FOUND");
                    }
                    this.lieges.Remove(vassal);
                    return Reply.Json(new JObject());
                }
                if (method == "GET" && parts.Length == 3 && parts[1] == "player" && Guid.TryParse(parts[2], out id) && this.accounts.Players.ContainsKey(id))
                {
                    var players = new List<Guid> { id };
                    for (Guid up = id; this.lieges.TryGetValue(up, out Guid next); up = next) players.Add(next);
                    if (string.Equals(query["vassals"], "true", StringComparison.OrdinalIgnoreCase))
                    {
                        players.AddRange(this.lieges.Where(p => p.Value == id).Select(p => p.Key));
                    }
                    return Reply.Json(new JObject
                    {
                        ["players"] = new JObject(players.Select(p => new JProperty(p.ToString(), this.AllegianceInfo(p)))),
                        ["metadata"] = this.Metadata(players),
                    });
                }
                if (method == "GET" && parts.Length == 4 && parts[1] == "player" && parts[3] == "info" && Guid.TryParse(parts[2], out id)
                    && this.accounts.Players.TryGetValue(id, out Player tagged))
                {
                    JToken info;
                    lock (tagged.Lock) tagged.Documents.TryGetValue("game-player-info:info", out info);
                    return Reply.Json(new JObject { ["players"] = new JObject { [id.ToString()] = new JObject { ["tag"] = info?["allegiance_tag"], ["pending_tag"] = null, ["retag_tokens"] = 1 } } });
                }
            }
            return null;
        }

        private Reply CreateOffer(Player player, Guid vassal, Guid liege, string type)
        {
            if ((type != "INVITE" && type != "PETITION") || (type == "INVITE" ? liege : vassal) != player.Id || vassal == liege
                || !this.accounts.Players.ContainsKey(vassal) || !this.accounts.Players.ContainsKey(liege))
            {
                return Reply.Problem(400, "Bad Request", "An offer names two players and is made by the liege (INVITE) or the vassal (PETITION).", "ERROR_INVALID_OFFER");
            }
            // The other side's offer for the same pledge: this one answers it.
            if (this.offers.Any(o => (Guid)o["vassal_id"] == vassal && (Guid)o["liege_id"] == liege && (string)o["type"] != type))
            {
                return this.Pledge(vassal, liege) ?? new Reply { Status = 204 };
            }
            Reply refused = this.CanPledge(vassal, liege);
            if (refused != null)
            {
                return refused;
            }
            this.offers.RemoveAll(o => (Guid)o["vassal_id"] == vassal && (Guid)o["liege_id"] == liege);
            DateTime now = DateTime.UtcNow;
            this.offers.Add(new JObject
            {
                ["vassal_id"] = vassal,
                ["liege_id"] = liege,
                ["type"] = type,
                ["created"] = now,
                ["expires"] = now + OfferLifetime,
                ["status"] = "PENDING",
            });
            return Reply.Json(new JObject(), 201);
        }

        /// <summary>Pledges the vassal to the liege, dropping the vassal's offers; null, or the refusal.</summary>
        private Reply Pledge(Guid vassal, Guid liege)
        {
            Reply refused = this.CanPledge(vassal, liege);
            if (refused != null)
            {
                return refused;
            }
            this.lieges[vassal] = liege;
            this.offers.RemoveAll(o => (Guid)o["vassal_id"] == vassal);
            return null;
        }

        private Reply CanPledge(Guid vassal, Guid liege)
        {
            if (this.lieges.ContainsKey(vassal))
            {
                return Reply.Problem(409, "Conflict", "The vassal already has a liege.", "ERROR_VASSAL_ALREADY_PLEDGED");
            }
            if (this.lieges.Count(p => p.Value == liege) >= AllegianceSlots)
            {
                return Reply.Problem(409, "Conflict", "The liege has no free slot.", "ERROR_NOT_ENOUGH_SLOTS");
            }
            for (Guid up = liege; ; )
            {
                if (up == vassal)
                {
                    return Reply.Problem(409, "Conflict", "The liege is the vassal's own follower.", "ERROR_WILL_NOT_FIT");
                }
                if (!this.lieges.TryGetValue(up, out up)) break;
            }
            return null;
        }

        /// <summary>A player's place in the hierarchy (AllegiancePlayerInfo).</summary>
        private JObject AllegianceInfo(Guid id)
        {
            List<Guid> vassals = this.lieges.Where(p => p.Value == id).Select(p => p.Key).ToList();
            Player player;
            JToken info = null;
            if (this.accounts.Players.TryGetValue(id, out player))
            {
                lock (player.Lock) player.Documents.TryGetValue("game-player-info:info", out info);
            }
            return new JObject
            {
                ["followers"] = this.Followers(id).Count(),
                ["height"] = this.Height(id),
                ["liege_id"] = this.lieges.TryGetValue(id, out Guid liege) ? liege : Guid.Empty,
                ["private_slots"] = 0,
                ["public_slots"] = AllegianceSlots - vassals.Count,
                ["slots"] = AllegianceSlots,
                ["tag"] = info?["allegiance_tag"],
            };
        }

        /// <summary>Everyone below the player in the hierarchy.</summary>
        private IEnumerable<Guid> Followers(Guid id) =>
            this.lieges.Where(p => p.Value == id).SelectMany(p => new[] { p.Key }.Concat(this.Followers(p.Key)));

        /// <summary>How many levels of followers the player has below it.</summary>
        private int Height(Guid id) =>
            this.lieges.Where(p => p.Value == id).Select(p => 1 + this.Height(p.Key)).DefaultIfEmpty(0).Max();

        /// <summary>The player's liege, if it has one.</summary>
        private Guid? Liege(Guid id)
        {
            lock (this.allegianceLock) return this.lieges.TryGetValue(id, out Guid liege) ? liege : (Guid?)null;
        }

        /// <summary>The player's allegiance: its leader and everyone below it (the player alone when it is in none).</summary>
        private List<Guid> AllegianceMembers(Guid id)
        {
            Guid leader = this.AllegianceLeader(id) ?? id;
            lock (this.allegianceLock) return new[] { leader }.Concat(this.Followers(leader)).ToList();
        }

        /// <summary>The top of the player's chain of lieges (the allegiance's leader); null when the player is in no allegiance.</summary>
        private Guid? AllegianceLeader(Guid id)
        {
            lock (this.allegianceLock)
            {
                if (!this.lieges.ContainsKey(id) && !this.lieges.ContainsValue(id)) return null;
                while (this.lieges.TryGetValue(id, out Guid next)) id = next;
                return id;
            }
        }
    }
}
