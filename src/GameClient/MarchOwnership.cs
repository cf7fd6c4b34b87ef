namespace GameClient
{
	/// <summary>
	/// Whether a march slot of the HUD is the player's, or which requirement stands before the next
	/// one (MarchSlotUtils.IsAdditionalMarchesAvailable).
	/// </summary>
	public enum MarchOwnership
	{
		Unavailable,
		Owned,
		RequiresMaester,
		RequiresKeepLevel,
		RequiresResearch,
		CurrentlyGathering,
	}
}
