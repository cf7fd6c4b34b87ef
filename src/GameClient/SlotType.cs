namespace GameClient
{
    /// <summary>
    /// What an allegiance slot of a player's bannermen view holds.
    /// </summary>
    public enum SlotType
    {
        LiegeOccupied,
        LiegeEmpty,
        VassalOccupied,
        VassalEmpty,
        Locked,
    }
}
