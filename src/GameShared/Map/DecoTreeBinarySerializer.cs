using System;
using System.IO;
using Turbine.Threading.Tasks;
using GameShared.Serialization;

namespace GameShared.Map
{
	/// <summary>
	/// Serializes an <see cref="RStarTree{HierarchicalRStarLeaf}"/> into a binary stream.
	/// </summary>
	public abstract class DecoTreeBinarySerializer : ISerializer<RStarTree<HierarchicalRStarLeaf>>
	{
        /// <summary>
        /// If the serializer should take the data ID into account when serializing
        /// the ID of a HierarchicalRStarDirectLeaf, it overrides this and sets an atlas
        /// that maps the data ID to a serialized ID.
        /// </summary>
		protected abstract IDataIDAtlas<byte> IdAtlas { get; }

        /// <summary>
        /// The type of references to use when serializing.
        /// </summary>
		protected RStarRefIDType ReferenceIDType { get; private set; }

        /// <summary>
        /// Serializes the specified tree.
        /// </summary>
        /// <param name="tree">The tree.</param>
        /// <returns>A stream containing the serialized map chunk</returns>
        public Stream Serialize(RStarTree<HierarchicalRStarLeaf> tree)
		{
			MemoryStream stream = new MemoryStream();
			// Must run before SerializeHeader, which writes the chosen type, and before any
			// reference leaf is written.
			DetermineReferenceIDType(tree);
			SerializeHeader(stream, tree);
			// Nodes are written depth-first (pre-order), the order in which
			// DecoTreeBinaryDeserializer reads them back.
			SerializeRStarTreeNode(stream, tree.Root);
			stream.Flush();
			// Flush does nothing on a MemoryStream; the rewind lets the caller read from the
			// start. The caller owns the stream.
			stream.Seek(0, SeekOrigin.Begin);
			return stream;
		}

        /// <summary>
        /// Determines the reference ID type to use when HierarchicalRStarReferenceLeafs are serialized.
        /// </summary>
        /// <param name="tree">The tree</param>
		private void DetermineReferenceIDType(RStarTree<HierarchicalRStarLeaf> tree)
		{
			// Starting at 0 means a tree with no reference leaves, or with only negative IDs,
			// picks Short.
			long maxRefID = 0;
			foreach(HierarchicalRStarLeaf leaf in tree)
			{
				if(!leaf.IsLeafData)
				{
					HierarchicalRStarReferenceLeaf reference = (HierarchicalRStarReferenceLeaf) leaf;
					maxRefID = Math.Max(maxRefID, reference.ID);
				}
			}

			// The comparisons are strict. A max ID of 32767 (Int16.MaxValue) already uses Int,
			// 40000 uses Int, and 3000000000 uses Long.
			if(maxRefID < Int16.MaxValue)
			{
				ReferenceIDType = RStarRefIDType.Short;
			}
			else if(maxRefID < Int32.MaxValue)
			{
				ReferenceIDType = RStarRefIDType.Int;
			}
			else
			{
				ReferenceIDType = RStarRefIDType.Long;
			}
		}

        /// <summary>
        /// Serializes the RStar tree header.
        /// </summary>
        /// <param name="stream">The stream to serialize to.</param>
        /// <param name="tree">The tree to serialize.</param>
		private void SerializeHeader(Stream stream, RStarTree<HierarchicalRStarLeaf> tree)
		{
			BinarySerializationUtils.WriteToStream((byte) ReferenceIDType, stream);
			// The root level is written so the reader knows how many levels lie above the leaf
			// nodes at level 0.
			BinarySerializationUtils.WriteToStream(tree.Root.Level, stream); 
		}

        /// <summary>
        /// Serializes a tree node
        /// </summary>
        /// <param name="stream">The stream to serialize to.</param>
        /// <param name="node">The node to serialize.</param>
		private void SerializeRStarTreeNode(Stream stream, RStarTreeNode node)
		{
			SerializeExtents(stream, node.Extents);
			int numChildren = node.NumEntries;
			// For a leaf node this counts leaf entries; otherwise it counts child nodes.
			BinarySerializationUtils.WriteToStream(numChildren, stream);
			
			if(!node.IsLeaf)		// Serialize subtrees
			{
				SerializeInternalNodeChildren(stream, node, numChildren);
			}
			else		// This node is a leaf node, serialize the <HierarchicalRStarLeaf> children
			{
				SerializeLeafChildren(stream, node, numChildren);
			}
		}

        /// <summary>
        /// Serializes the children of a RStar node that is relevant to aggregation and not an
        /// actual leaf.
        /// </summary>
        /// <param name="stream">The stream to serialize to.</param>
        /// <param name="node">The node to serialize.</param>
        /// <param name="numChildren">The number of children the node has.</param>
		private void SerializeInternalNodeChildren(Stream stream, RStarTreeNode node, int numChildren)
		{
			for(int i = 0; i < numChildren; ++i)
			{
				RStarTreeNode child = node.GetChildNode(i);
				SerializeRStarTreeNode(stream, child);
			}
		}

        /// <summary>
        /// Serializes the children of a RStar node that is technically considered a leaf
        /// with the contents being HeirarchicalRStarLeaves.
        /// </summary>
        /// <param name="stream">The stream to serialize to.</param>
        /// <param name="node">The node to serialize.</param>
        /// <param name="numChildren">The number of children the node has.</param>
		private void SerializeLeafChildren(Stream stream, RStarTreeNode node, int numChildren)
		{
			for(int i = 0; i < numChildren; ++i)
			{
				HierarchicalRStarLeaf child = node.GetLeafData<HierarchicalRStarLeaf>(i);
				SerializeExtents(stream, child.Extents);
				// 1 means a direct leaf and 0 a reference. The reader treats any value other than
				// 1 as a reference.
				byte isLeafData = child.IsLeafData ? (byte) 1 : (byte) 0;
				BinarySerializationUtils.WriteToStream(isLeafData, stream);

				if(child.IsLeafData)
				{
					HierarchicalRStarDirectLeaf<IMapObject> direct = (HierarchicalRStarDirectLeaf<IMapObject>) child;
					SerializeDirectLeaf(stream, direct);
				}
				else
				{
					HierarchicalRStarReferenceLeaf reference = (HierarchicalRStarReferenceLeaf) child;
					SerializeReferenceLeaf(stream, reference);
				}
			}
		}

        /// <summary>
        /// Serializes a leaf that references an actual child tree.
        /// </summary>
        /// <param name="stream">The stream to serialize to.</param>
        /// <param name="child">The leaf to serialize.</param>
		private void SerializeReferenceLeaf(Stream stream, HierarchicalRStarReferenceLeaf child)
		{
			switch(ReferenceIDType)
			{
				case RStarRefIDType.Short:
					// The narrowing casts rely on DetermineReferenceIDType having seen every
					// reference ID in this tree.
					BinarySerializationUtils.WriteToStream((short) child.ID, stream);
					break;
				case RStarRefIDType.Int:
					BinarySerializationUtils.WriteToStream((int) child.ID, stream);
					break;
				case RStarRefIDType.Long:
					BinarySerializationUtils.WriteToStream(child.ID, stream);
					break;
				default:
                    throw new InvalidOperationException(string.Format("No known serialization type for reference ID type: {0}", ReferenceIDType));
			}
		}
		
        /// <summary>
        /// Serializes a leaf that contains data.
        /// </summary>
        /// <param name="stream">The stream to serialize to.</param>
        /// <param name="leaf">The leaf to serialize.</param>
		private void SerializeDirectLeaf(Stream stream, HierarchicalRStarDirectLeaf<IMapObject> leaf)
		{
			// Only the type's atlas ID is written. The object's other state is not stored, and on
			// read the object is rebuilt from the leaf extents.
			SerializeMapObject(stream, leaf.Contents);
		}
		
        /// <summary>
        /// Serializes a map object.
        /// </summary>
        /// <param name="stream">The stream to serialize to.</param>
        /// <param name="mapObject">The map object to serialize.</param>
		private void SerializeMapObject(Stream stream, IMapObject mapObject)
		{
			byte atlasID;
			// Every map object type in the tree needs an atlas entry. Otherwise serialization
			// throws partway through, leaving the stream incomplete.
			if(!IdAtlas.TryGetAtlasIDByDID(mapObject.TypeID, out atlasID))
			{
                throw new InvalidOperationException(string.Format("Error: No atlas ID for Data ID: {0}", mapObject.TypeID));
			}

			BinarySerializationUtils.WriteToStream(atlasID, stream);
		}

        /// <summary>
        /// Serializes MapRect extents
        /// </summary>
        /// <param name="stream">The stream to serialize to.</param>
        /// <param name="extents">The extents to serialize.</param>
		private void SerializeExtents(Stream stream, MapRect extents)
		{
			// The order X, Y, width, height must match DeserializeExtents, which reads four
			// single-precision floats.
			BinarySerializationUtils.WriteToStream(extents.X, stream);
			BinarySerializationUtils.WriteToStream(extents.Y, stream);
			BinarySerializationUtils.WriteToStream(extents.Width, stream);
			BinarySerializationUtils.WriteToStream(extents.Height, stream);
		}
	}
}
