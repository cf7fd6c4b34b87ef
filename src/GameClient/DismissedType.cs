namespace GameClient
{
	/// <summary>
	/// The Avro enum DismissedType of the TroopTrapDismiss event; symbols in schema order.
	/// </summary>
	public enum DismissedType
	{
		healthy,
		traps,
		wounded,
	}
}
