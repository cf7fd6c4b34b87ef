/*
 * A deco chunk that can be edited during generation: objects are added to and removed from its
 * R*-tree through AddDeco and RemoveDeco.
 */
using System.Collections.Generic;
using GameShared.Map;

namespace ToolsShared.MapGeneration
{
    public class GeneratedDecoChunk : DecoChunk
    {
        public GeneratedDecoChunk()
        {
            
        }

        /// <summary>
        /// Builds a new tree holding every object of the other chunk, so later edits to this tree
        /// leave the other chunk's tree unchanged.
        /// </summary>
        public GeneratedDecoChunk(DecoChunk other)
        {
            Deco = new RStarTree<IMapObject>();
            foreach (IMapObject decoObject in other.GetAllObjects())
            {
                Deco.Add(decoObject);
            }
        }

        public void AddDeco(IMapObject deco)
        {
            Deco.Add(deco);
        }

        public bool RemoveDeco(IMapObject decoObject)
        {
            return Deco.Remove(decoObject);
        }
    }
}
