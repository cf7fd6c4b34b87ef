namespace GameClient
{
	/// <summary>
	/// The name a button reports in its button-press analytics event; set per button in the scene.
	/// </summary>
	public enum ButtonName
	{
		Unspecified,
	}
}
