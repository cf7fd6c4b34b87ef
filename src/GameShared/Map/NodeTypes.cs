/*
 * Shared DataID constant that identifies the player keep map node type.
 */
namespace GameShared.Map {
    using Turbine;
    
    
    public static class NodeTypes {
        
        public static readonly DataID PlayerKeep = DataID.GetOrCreate("nodeType_playerkeep");
    }
}
