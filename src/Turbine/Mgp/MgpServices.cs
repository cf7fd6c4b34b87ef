/*
 * String constants naming services, usable as locator keys. The Guild constant's value differs
 * from its member name.
 */
namespace Turbine.Mgp
{
    public class MgpServices
    {
        public const string Authentication = "authentication";
        public const string Combat = "combat";
        public const string IdMap = "idmap";
        public const string Feed = "feed";
        public const string Guild = "syndicate";
        public const string Leaderboard = "leaderboard";
        public const string MatchMaking = "matchmaking";
        public const string LogUpload = "logupload";
        public const string SupportTicket = "supportticket";
        public const string Logs = "logs";
    }
}
