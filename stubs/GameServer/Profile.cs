// Stands in for the game's servers: the game player info service. GET v1/player/{p}/info answers the player's record
// (made at instantiation); PUTs of the player's own name, avatar, banner, tag and language change it and answer an
// inventory response holding the changed items ({owners: {<p>: {}}} when none: an avatar change that doesn't pay gold
// spends an item_AvatarChange_1 the player holds): the avatar is kept as its data id, the banner as the game
// reads it back (BannerDesc): the saved values of its five parts (rows of BannerBackgroundTable, BannerSigilTable
// and BannerColorTable), comma-separated. A rename (which spends a rename token when asked to) and a retag are
// accepted at once: player_rename_accepted / player_retag_accepted on the player's playerinfo feed.
using System;
using System.Collections.Generic;
using System.Linq;
using GameShared;
using Newtonsoft.Json.Linq;

namespace StandIns
{
    internal sealed partial class Services
    {
        private static readonly Dictionary<string, string> PlayerInfoFields = new Dictionary<string, string>
        {
            ["name"] = "name", ["avatar"] = "avatar", ["tag"] = "allegiance_tag", ["language"] = "lang",
        };
        /// <summary>The banner's parts, in the order the game saves them, and the table of each.</summary>
        private static readonly (string Field, string Table)[] BannerParts =
        {
            ("background", "BannerBackgroundTable"), ("sigil", "BannerSigilTable"), ("color_primary", "BannerColorTable"),
            ("color_secondary", "BannerColorTable"), ("color_sigil", "BannerColorTable"),
        };

        private Reply PlayerInfo(Player caller, string method, string path, JToken json)
        {
            // v1/player/{player id}/{info|name|avatar|banner|tag|language}
            string[] parts = path.Split('/');
            Guid id;
            Player target;
            if (parts.Length != 4 || parts[0] != "v1" || parts[1] != "player" || !Guid.TryParse(parts[2], out id)
                || !this.accounts.Players.TryGetValue(id, out target))
            {
                return Reply.Problem(404, "Not Found", $"No player at {path}.", "ERROR_PLAYER_NOT_FOUND");
            }
            JToken stored;
            if (!target.Documents.TryGetValue("game-player-info:info", out stored))
            {
                return Reply.Problem(404, "Not Found", "The player has not been instantiated.", "ERROR_PLAYER_NOT_INSTANTIATED");
            }
            var info = (JObject)stored;
            if (method == "GET" && parts[3] == "info")
            {
                lock (target.Lock) return Reply.Json(info.DeepClone());
            }
            if (method == "PUT" && target == caller && json is JObject change)
            {
                var changed = new List<(string, JObject)>();
                lock (target.Lock)
                {
                    string field;
                    if (parts[3] == "banner")
                    {
                        info["banner"] = string.Join(",", BannerParts.Select(p => BannerValue(p.Table, (long?)change[p.Field] ?? 0)));
                    }
                    else if (PlayerInfoFields.TryGetValue(parts[3], out field))
                    {
                        info[field] = (string)change[field];
                        if (parts[3] == "name" && (bool?)change["use_token"] == true && (int)info["rename_tokens"] > 0)
                        {
                            info["rename_tokens"] = (int)info["rename_tokens"] - 1;
                        }
                        // An avatar change that doesn't pay gold spends an avatar change item the player holds.
                        if (parts[3] == "avatar" && (bool?)change["use_gold"] != true
                            && this.inventory.Bag(target, "item").Any(i => (long)i["item_def"] == ReservedDataID.AvatarChange.ID))
                        {
                            changed.Add(this.inventory.Stack(target, "item", ReservedDataID.AvatarChange.ID, -1));
                        }
                    }
                    else
                    {
                        return Reply.Problem(404, "Not Found", $"Nothing is served at {path}.");
                    }
                }
                if (parts[3] == "name" || parts[3] == "tag")
                {
                    this.feed.Publish($"playerinfo:v1/player/{target.Id}/subscription", "system",
                        new JObject { ["type"] = parts[3] == "name" ? "player_rename_accepted" : "player_retag_accepted" });
                }
                return Reply.Json(this.inventory.Answer(target, changed));
            }
            return Reply.Problem(405, "Method Not Allowed", $"{method} {path} is not allowed.");
        }

        /// <summary>The saved value of the banner part with the data id (0 when the table has no such row).</summary>
        private static int BannerValue(string table, long id)
        {
            return (int?)Inventory.Row(table, id)?["Value"] ?? 0;
        }
    }
}
