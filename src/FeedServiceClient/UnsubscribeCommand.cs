using System;
using System.Collections.Generic;

namespace FeedServiceClient
{
    /// <summary>
    /// Unsubscribe a player from specific categories or (if no categories are given) all feed categories.
    /// </summary>
    public class UnsubscribeCommand : DelegatedFeedCommand<UnsubscribeCommandData>
    {
        /// <summary>
        /// The actual command string.
        /// </summary>
        public override string CommandString { get { return commandString; } }

        /// <summary>
        /// COMMAND: unsubscribe
        /// </summary>
        static readonly string commandString = "unsubscribe";

        /// <summary>
        /// The categories to unsubscribe from.
        /// </summary>
        public IEnumerable<string> Categories { get; private set; }

        /// <summary>
        /// Create a new unsubscribe command.
        /// </summary>
        /// <param name="data">The feed id.</param>
        /// <param name="responseHandler">Fired when the Response message has been received.</param>
        public UnsubscribeCommand(UnsubscribeCommandData data, EventHandler<CommandResponseEventArgs> responseHandler)
            : base(data, responseHandler)
        {
            // Categories stays null when Data.Categories is null or empty, which means every
            // category is unsubscribed. Split keeps spaces and empty pieces, so "a, b" yields "a"
            // and " b".
            if (!string.IsNullOrEmpty(Data.Categories))
            {
                // "chat,map" becomes two entries. A trailing comma adds an empty string entry.
                Categories = Data.Categories.Split(',');
            }
        }
    }
}
