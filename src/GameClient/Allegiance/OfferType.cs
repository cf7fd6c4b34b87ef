namespace GameClient.Allegiance
{
	/// <summary>
	/// What an allegiance offer asks for: to take the other player as vassal, or as liege.
	/// </summary>
	public enum OfferType
	{
		Unknown,
		Vassal,
		Liege,
	}
}
