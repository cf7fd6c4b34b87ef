/*
 * Marker for the player_retag_rejected feed event, carrying no payload fields.
 */
using FeedServiceClient;

namespace GameClient
{
    [FeedEventData("player_retag_rejected")]
    internal class AllegianceRetagRejectedEvent : FeedEventData
    {
    }
}
