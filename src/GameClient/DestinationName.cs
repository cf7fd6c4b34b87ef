namespace GameClient
{
	/// <summary>
	/// Where a button leads, as reported in its button-press analytics event; set per button in the
	/// scene.
	/// </summary>
	public enum DestinationName
	{
		Unspecified,
	}
}
