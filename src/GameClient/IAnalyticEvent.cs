using Avro.Specific;

namespace GameClient
{
	/// <summary>
	/// An analytics event record: an Avro record that carries its own event name.
	/// </summary>
	public interface IAnalyticEvent : ISpecificRecord
	{
		string EventName { get; set; }
	}
}
