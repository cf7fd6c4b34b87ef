namespace GameShared.Map
{
	// Created on demand
	// This class is able to be serialized with the MapObjectConverter
	public class PlayerCampNode : OwnedMapNode, ILeveledMapNode, IOwnedMapNode, IMapNode
	{
		/// <summary>
		/// Declares its own Level because it derives from OwnedMapNode rather than LeveledMapNode.
		/// </summary>
		protected int level;
		public int Level { get => level; set => SetProperty(ref level, value); }
	}
}
