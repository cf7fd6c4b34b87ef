// Stands in for the game's servers: the log upload service. POST /v1/log, at the server's root (the client joins
// its endpoint "/v1/log" to the logupload address as a URI, which replaces the address's path; no session token:
// the body names the player, {logs, session_id, unauthenticated_player_id, client_version, hash}) says on the
// server's output how many lines came from which player and session.
using System;
using Newtonsoft.Json.Linq;

namespace StandIns
{
    internal sealed partial class Services
    {
        private Reply LogUpload(string method, string path, JToken json)
        {
            if (method != "POST" || path != "v1/log")
            {
                return null;
            }
            if (!(json is JObject upload) || !(upload["logs"] is JArray lines))
            {
                return Reply.Problem(400, "Bad Request", "An upload needs its logs.", "ERROR_CLIENT_INVALID_JSON");
            }
            Console.WriteLine($"log upload kept: {lines.Count} lines from player {upload["unauthenticated_player_id"]}, session {upload["session_id"]}");
            Console.Out.Flush();
            return Reply.Json(new JObject());
        }
    }
}
