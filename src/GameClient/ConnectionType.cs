namespace GameClient
{
	/// <summary>
	/// The Avro enum ConnectionType of the ProfilerSample event; symbols in schema order.
	/// </summary>
	public enum ConnectionType
	{
		none,
		carrier,
		local,
	}
}
