/*
 * Callback type that receives the DataID of the seat whose bubble changed.
 */
using GameShared;

namespace GameClient.SeatsOfPower
{
    public delegate void OnBubbleChangedEvent(DataID seatID);
}
