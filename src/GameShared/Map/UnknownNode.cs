namespace GameShared.Map
{
	/// <summary>
	/// An unknown type of node for a region.
	/// </summary>
	public class UnknownNode : MapNode
	{
	}
}
