namespace GameClient
{
	/// <summary>
	/// How another player or allegiance stands to the local player (AllegianceModel.GetRelationshipToMyPlayer).
	/// </summary>
	public enum AlignmentToPlayer
	{
		Neutral,
		Mine,
		Friendly,
		Enemy,
	}
}
