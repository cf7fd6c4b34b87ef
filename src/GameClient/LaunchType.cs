namespace GameClient
{
	/// <summary>
	/// The Avro enum LaunchType of the ProfilerSample event; symbols in schema order.
	/// </summary>
	public enum LaunchType
	{
		Normal,
		Install,
		Update,
	}
}
