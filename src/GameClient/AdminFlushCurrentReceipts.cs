/*
 * Handles the AdminFlushCurrentReceipts admin feed event by logging that it arrived and telling
 * the current IapService instance to flush the receipts it holds.
 */
using System;
using FeedServiceClient;
using Newtonsoft.Json;
using Turbine.Logging;

namespace GameClient
{
    [FeedEventData( "AdminFlushCurrentReceipts" )]
    [JsonObject( MemberSerialization.OptIn )]
    class AdminFlushCurrentReceipts : FeedEventData
    {
        private static ILogger Log = LogManager.Current.GetLogger<AdminFlushCurrentReceipts>();

        /// <summary>
        /// Because of the OptIn setting, only members marked JsonProperty are bound from the
        /// payload, so this one is filled from created_at.
        /// </summary>
        [JsonProperty( "created_at" )]
        public DateTime Timestamp { get; set; }

        public static void HandleEvent( object sender, AdminFlushCurrentReceipts eventData )
        {
            Log.Info( "AdminFlushCurrentReceipts event received, clearing all current receipts for the user." );

            // Kill all current receipts
            IapService.Current.FlushReceipts();
        }
    }
}
