namespace GameClient
{
	/// <summary>
	/// The Avro enum TrainedType of the TroopTrapTrainingStart event; symbols in schema order.
	/// </summary>
	public enum TrainedType
	{
		troops,
		traps,
	}
}
