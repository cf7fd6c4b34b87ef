// Stands in for the game's servers: the log upload service. POST /v1/log, at the server's root (the client joins
// its endpoint "/v1/log" to the logupload address as a URI, which replaces the address's path; no session token:
// the body names the player, {logs, session_id, unauthenticated_player_id, client_version, hash}) keeps the
// uploaded log in memory, by player and session, and says so on the server's output.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace StandIns
{
    internal sealed partial class Services
    {
        private readonly ConcurrentDictionary<string, List<JObject>> uploadedLogs = new ConcurrentDictionary<string, List<JObject>>();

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
            string key = (string)upload["unauthenticated_player_id"] + " " + (string)upload["session_id"];
            List<JObject> kept = this.uploadedLogs.GetOrAdd(key, _ => new List<JObject>());
            lock (kept) kept.Add(upload);
            Console.WriteLine($"log upload kept: {lines.Count} lines from player {upload["unauthenticated_player_id"]}, session {upload["session_id"]}");
            Console.Out.Flush();
            return Reply.Json(new JObject());
        }
    }
}
