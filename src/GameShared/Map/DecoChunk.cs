using System.Collections.Generic;
using Newtonsoft.Json;

namespace GameShared.Map
{
    /// <summary>
    /// An area of the world map holding the deco objects that are saved/loaded
    /// with it.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class DecoChunk
    {
        private RStarTree<IMapObject> m_deco;

        /// <summary>
        /// Serialized through the tree's JsonConverter.
        /// </summary>
        [JsonProperty]
        protected RStarTree<IMapObject> Deco
        {
            get { return m_deco; }
            set { m_deco = value; }
        }

        public DecoChunk()
        {
            m_deco = new RStarTree<IMapObject>();
        }

        public IEnumerable<IMapObject> GetObjectsInAreaDeferred( MapRect rect )
        {
            // The list is built right away, not deferred, even though the method name says
            // otherwise.
            return m_deco.FindItemsInArea(rect, null);
        }

        public IEnumerable<IMapObject> GetAllObjects()
        {
            // The live tree is returned, so changing it while enumerating breaks the enumerator.
            return m_deco;
        }
    }
}
