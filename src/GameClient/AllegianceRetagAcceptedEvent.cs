/*
 * Marker for the player_retag_accepted feed event, carrying no payload fields.
 */
using FeedServiceClient;

namespace GameClient
{
    [FeedEventData("player_retag_accepted")]
    internal class AllegianceRetagAcceptedEvent : FeedEventData
    {
    }
}
