namespace GameShared.Map
{
	// This class is able to be serialized with the JsonConverter
	// If changed include the more properties, update the JsonConverter to cover serializing the new properties
	public class MonsterCampNode : LeveledMapNode
	{
	}
}
