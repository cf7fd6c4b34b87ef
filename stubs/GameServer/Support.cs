// Stands in for the game's servers: the support ticket service. GET v1/ticket/schema answers the one kind of issue a
// ticket can be about ("Feedback"); POST v1/ticket keeps the ticket with a reference code and answers
// {reference_code, created}; GET v1/ticket/{player} answers the player's last ticket.
using System;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace StandIns
{
    internal sealed partial class Services
    {
        private int lastTicket;

        private Reply Support(Player player, string method, string path, JToken json)
        {
            if (method == "GET" && path == "v1/ticket/schema")
            {
                return Reply.Json(new JObject
                {
                    ["en"] = new JObject { ["question_type"] = new JObject { ["name"] = "question_type", ["options"] = new JObject { ["Feedback"] = "Feedback" } } },
                });
            }
            if (method == "POST" && path == "v1/ticket")
            {
                if (!(json is JObject ticket))
                {
                    return Reply.Problem(400, "Bad Request", "The ticket is not JSON.", "ERROR_CLIENT_INVALID_JSON");
                }
                ticket["reference_code"] = $"T{Interlocked.Increment(ref this.lastTicket):D6}";
                ticket["created"] = DateTime.UtcNow;
                player.Documents["supportticket:last"] = ticket;
                return Reply.Json(new JObject { ["reference_code"] = ticket["reference_code"], ["created"] = ticket["created"] });
            }
            if (method == "GET" && path == $"v1/ticket/{player.Id}")
            {
                return player.Documents.TryGetValue("supportticket:last", out JToken last)
                    ? Reply.Json(new JObject { ["reference_code"] = last["reference_code"], ["created"] = last["created"] })
                    : Reply.Problem(404, "Not Found", "The player has filed no ticket.", "ERROR_TICKET_NOT_FOUND");
            }
            return null;
        }
    }
}
