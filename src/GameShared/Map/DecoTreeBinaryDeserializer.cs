using System;
using System.IO;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Tasks;

namespace GameShared.Map
{
    /// <summary>
    /// Deserializes a RStar tree with leaves of <see cref="HierarchicalRStarLeaf"/> from a stream.
    /// </summary>
	public abstract class DecoTreeBinaryDeserializer : IDeserializer<RStarTree<HierarchicalRStarLeaf>>
	{
        /// <summary>
        /// The atlas that maps the serialized atlas ID to the correct data ID.
        /// </summary>
		protected IDataIDAtlas<byte> idAtlas;

        /// <summary>
        /// The reference ID type of all the references leaves in the tree.
        /// </summary>
        private RStarRefIDType referenceIDType = RStarRefIDType.Long;

        /// <summary>
        /// Deserialize a RStar tree with leaves of <see cref="HierarchicalRStarLeaf"/> from the input stream.
        /// </summary>
        /// <param name="input">The stream to deserialize from.</param>
        /// <returns>A deserialized tree from the stream.</returns>
        public RStarTree<HierarchicalRStarLeaf> Deserialize(Stream input)
		{
			// The layout is a header (byte reference ID type, int32 root level), then nodes
			// depth-first, each as four float extents, an int32 child count, then its children.
			// Disposing the reader also closes the input stream.
			using(BinaryReader reader = new BinaryReader(input))
			{
				RStarTree<HierarchicalRStarLeaf> tree = new RStarTree<HierarchicalRStarLeaf>();

				int rootLevel;
				// The header must be read first because it sets referenceIDType, which every
				// reference leaf depends on. This is per-instance state, so one instance should
				// not deserialize two streams at once.
				DeserializeHeader(reader, out rootLevel);
				int numLeaves;
				RStarTreeNode root = DeserializeRStarTreeNode(reader, rootLevel, null, out numLeaves);

				tree.Root = root;
				// Count is the total number of leaf entries, summed over all leaf nodes.
				tree.Count = numLeaves;


				return tree;
			}
		}

        /// <summary>
        /// Deserializes a stream into an <see cref="RStarTree{HierarchicalRStarLeaf}"/>
        /// </summary>
        /// <param name="input">The stream to deserialize.</param>
        /// <param name="scheduler">The scheduler to deserialize on. Can be null.</param>
        /// <returns>A promise which resolves to the deserialized tree.</returns>
        public IPromise<RStarTree<HierarchicalRStarLeaf>> DeserializeDeferred(Stream input, ITaskScheduler scheduler = null)
        {
            return Deferred.Start<RStarTree<HierarchicalRStarLeaf>>(scheduler, () => Deserialize(input));
        }

        /// <summary>
        /// Deserializes the header information out the input stream.
        /// </summary>
        /// <param name="reader">A binary reader wrapping the input stream</param>
        /// <param name="rootLevel">The root level of the tree</param>
        private void DeserializeHeader(BinaryReader reader, out int rootLevel)
		{
			byte refIDType = reader.ReadByte();
			referenceIDType = (RStarRefIDType) refIDType;
			rootLevel = reader.ReadInt32();
		}

        /// <summary>
        /// Deserializes a tree node and its child tree nodes.
        /// </summary>
        /// <param name="reader">A binary reader wrapping the input stream</param>
        /// <param name="level">The current level of this node</param>
        /// <param name="parent">The parent of this node</param>
        /// <param name="numLeaves">The number of leaves this node has</param>
        /// <returns>A tree node.</returns>
        private RStarTreeNode DeserializeRStarTreeNode(BinaryReader reader, int level, RStarTreeNode parent, out int numLeaves)
		{
			// Levels count down from the root to 0, and only level 0 nodes hold leaf entries. For
			// example, root level 2 gives three node levels.
			RStarTreeNode node = new RStarTreeNode(parent, level == 0, level);
			node.Extents = DeserializeExtents(reader);
			int numChildren = reader.ReadInt32();
			numLeaves = 0;
			
			if(node.IsLeaf)
			{
				// In a leaf node the child count is the number of leaf entries.
				numLeaves = numChildren;

				for(int i = 0; i < numChildren; ++i)
				{
					HierarchicalRStarLeaf leaf = DeserializeLeaf(reader);
					RStarLeafData<HierarchicalRStarLeaf> leafData = new RStarLeafData<HierarchicalRStarLeaf>(leaf);
					leafData.Parent = node;
                    node.Children.Add(leafData);
				}
			}
			else
			{
				for(int i = 0; i < numChildren; ++i)
				{
					int subtreeLeaves;
					// Children are read recursively in the order they were written, so the stream
					// must be pre-order.
					RStarTreeNode child = DeserializeRStarTreeNode(reader, level - 1, node, out subtreeLeaves);
					numLeaves += subtreeLeaves;
                    node.Children.Add(child);
				}
			}

			return node;
		}

        /// <summary>
        /// Deserializes a leaf of the tree.
        /// </summary>
        /// <param name="reader">A binary reader wrapping the input stream.</param>
        /// <returns>The deserialized leaf</returns>
		private HierarchicalRStarLeaf DeserializeLeaf(BinaryReader reader)
		{
			MapRect leafExtents = DeserializeExtents(reader);
			byte isDirectLeaf = reader.ReadByte();
            // Only a byte of exactly 1 marks a direct leaf; any other value is read as a
            // reference.
            bool bIsDirectLeaf = (isDirectLeaf == 1);
			HierarchicalRStarLeaf leaf;
			if(bIsDirectLeaf)
			{
				leaf = DeserializeDirectLeaf(reader, leafExtents);
			}
			else
			{
				leaf = DeserializeReferenceLeaf(reader, leafExtents);
			}

			return leaf;
		}

        /// <summary>
        /// Deserializes a reference leaf
        /// </summary>
        /// <param name="reader">A binary reader wrapping the input stream.</param>
        /// <param name="rect">The extents of the reference child.</param>
        /// <returns>The deserialized leaf</returns>
        private HierarchicalRStarReferenceLeaf DeserializeReferenceLeaf(BinaryReader reader, MapRect rect)
		{
			long refID = 0;
			// The width must match what the serializer chose for this tree: Short reads 2 bytes,
			// Int 4 and Long 8. All of them widen to long.
			switch(referenceIDType)
			{
				case RStarRefIDType.Short:
					refID = reader.ReadInt16();
					break;
				case RStarRefIDType.Int:
					refID = reader.ReadInt32();
					break;
				case RStarRefIDType.Long:
					refID = reader.ReadInt64();
					break;
				default:
                    // An unrecognized header type byte fails here, at the first reference leaf,
                    // not when the header is read.
                    throw new InvalidOperationException(string.Format("No known deserialization for Reference ID Type: {0}", referenceIDType));
			}

			return new HierarchicalRStarReferenceLeaf(rect, refID);
		}

        /// <summary>
        /// Deserializes a data leaf
        /// </summary>
        /// <param name="reader">A binary reader wrapping the input stream</param>
        /// <param name="rect">The extents of this child</param>
        /// <returns>The deserialized leaf</returns>
		private HierarchicalRStarDirectLeaf<IMapObject> DeserializeDirectLeaf(BinaryReader reader, MapRect rect)
		{
			byte atlasID = reader.ReadByte();
			DataID typeID;
			// Subclasses must set idAtlas before deserializing. An atlas ID with no mapping throws
			// rather than producing an untyped object.
			if(!idAtlas.TryGetDIDByAtlasID(atlasID, out typeID))
			{
                throw new InvalidOperationException(string.Format("No DataID found for Atlas ID: {0}", atlasID));
			}

			// Direct leaves always come back as a DecoObject built from the leaf extents, whatever
			// type the serialized object had.
			DecoObject obj = new DecoObject(typeID, rect);
			return new HierarchicalRStarDirectLeaf<IMapObject>(obj);
		}

        /// <summary>
        /// Deserializes map rect extents
        /// </summary>
        /// <param name="reader">A binary reader wrapping the input stream</param>
        /// <returns>The deserialized map rect.</returns>
        private MapRect DeserializeExtents(BinaryReader reader)
		{
			// The order X, Y, width, height must match SerializeExtents.
			float x = reader.ReadSingle();
			float y = reader.ReadSingle();
			float width = reader.ReadSingle();
			float height = reader.ReadSingle();
			return new MapRect(x, y, width, height);
		}
	}
}
