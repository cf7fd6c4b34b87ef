namespace GameClient
{
	/// <summary>
	/// Whether the game account is bound to a social platform account; Unknown until the platform
	/// has been asked.
	/// </summary>
	public enum BindableAccountState
	{
		Unknown,
		Bound,
		Unbound,
	}
}
