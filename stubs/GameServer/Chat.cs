// Stands in for the game's servers: the chat service. A message posted (v1/kingdom, v1/liege/{liege},
// v1/player/{p}/allegiance) is published as a chat event, with its sender's metadata, to the chat feed it is for:
// chat:kingdom for everybody; chat:liege:{liege} for a liege and its direct vassals, which the liege reads through its
// vassal subscription (allegiance v1/player/{p}/subscription/vassal) and the vassals through their liege subscription
// (.../subscription/liege); for the whole allegiance, chat:allegiance:{member} of each of its members as they stand when
// the message is posted (the client subscribes once, to its own allegiance chat, and keeps that subscription when it
// pledges).
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace StandIns
{
    internal sealed partial class Services
    {
        private const string KingdomChatFeed = "chat:kingdom";

        private Reply PostChat(Player player, string path, JToken json)
        {
            string text = (string)json?["message"];
            if (text == null)
            {
                return Reply.Problem(400, "Bad Request", "A chat message needs a message.", "ERROR_MESSAGE");
            }
            string[] feedNames;
            string[] parts = path.Split('/');
            if (path == "v1/kingdom") feedNames = new[] { KingdomChatFeed };
            else if (parts.Length == 3 && parts[1] == "liege") feedNames = new[] { "chat:liege:" + parts[2] };
            else if (parts.Length == 4 && parts[1] == "player" && parts[3] == "allegiance" && parts[2] == player.Id.ToString())
                feedNames = new[] { player.Id }.Concat(this.AllegianceMembers(player.Id).Where(m => m != player.Id)).Select(this.AllegianceChatFeed).ToArray();
            else return Reply.Problem(404, "Not Found", $"Nothing is served at {path}.");

            string language;
            JToken info;
            lock (player.Lock)
            {
                language = player.Documents.TryGetValue("game-player-info:info", out info) ? (string)info["lang"] ?? "en-US" : "en-US";
            }
            var message = new JObject
            {
                ["type"] = "chat",
                ["sender"] = player.Id,
                ["lang"] = language,
                ["message"] = new JObject { [language] = new JObject { ["raw"] = text, ["clean"] = text } },
                ["metadata"] = this.Metadata(new[] { player.Id }),
            };
            // The answer names the event on the sender's own feed (the first).
            JObject feedEvent = feedNames.Select(f => this.feed.Publish(f, "chat", (JObject)message.DeepClone())).ToList()[0];
            return Reply.Json(new JObject { ["event_id"] = feedEvent["event_id"] });
        }

        /// <summary>The chat feed a subscription path stands for, or null when it is no chat subscription.</summary>
        private string ChatFeedName(string service, string path)
        {
            string[] parts = path.Split('/');
            Guid player;
            if (service == "chat" && path.EndsWith("/kingdom")) return KingdomChatFeed;
            if (parts.Length == 4 && parts[1] == "player" && parts[3] == "allegiance" && service == "chat" && Guid.TryParse(parts[2], out player)
                || parts.Length == 4 && parts[1] == "chat" && parts[2] == "player" && service == "allegiance" && Guid.TryParse(parts[3], out player))
            {
                return this.AllegianceChatFeed(player);
            }
            if (service == "allegiance" && parts.Length == 5 && parts[3] == "subscription" && Guid.TryParse(parts[2], out player))
            {
                if (parts[4] == "vassal") return "chat:liege:" + player;
                if (parts[4] == "liege") return "chat:liege:" + (this.Liege(player) ?? Guid.Empty);
            }
            return null;
        }

        private string AllegianceChatFeed(Guid player) => "chat:allegiance:" + player;
    }
}
