namespace GameClient
{
	/// <summary>
	/// The Avro enum CanceledType of the TimerCanceled event; symbols in schema order.
	/// </summary>
	public enum CanceledType
	{
		building,
		healing,
	}
}
