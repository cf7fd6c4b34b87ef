/*
 * Declares two feed event types with no payload, one for accepted and one for rejected player
 * rename notifications.
 */
using FeedServiceClient;

namespace GameClient
{
    [FeedEventData("player_rename_accepted")]
    class KingdomRenameAcceptedEvent : FeedEventData
    {
        public KingdomRenameAcceptedEvent(){}
    }

    [FeedEventData("player_rename_rejected")]
    class KingdomRenameRejectedEvent : FeedEventData
    {
        public KingdomRenameRejectedEvent() {}
    }
}
