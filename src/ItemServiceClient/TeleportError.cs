/*
 * Reasons a teleport can be refused, such as lacking an item or location.
 */
namespace ItemServiceClient
{
    public enum TeleportError
    {
        NoItem,
        ActiveMatch,
        InSeatOfPower,
        InvalidLocation
    }
}
