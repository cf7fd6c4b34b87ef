namespace GameClient.MapGeneration
{
	/// <summary>
	/// What a map-generation pass records about how it populated the map; the info writers take it
	/// at construction.
	/// </summary>
	public class DynamicMapPopulationMetadata
	{
	}
}
