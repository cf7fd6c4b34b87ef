/*
 * Converts an RStarTreeNode and its whole subtree to nested JSON objects, each with extents under
 * E and children under C, plus a level under V on a node with no parent. Reading walks the objects
 * recursively: only the top node's level is read, and each child's level is its parent's minus
 * one. Level 0 therefore marks a leaf, whose children are leaf data items rather than nodes. Leaf
 * items are read through a fresh RStarLeafDataConverter and given the leaf node as their parent.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using Turbine;

namespace GameShared.Map
{
    public class RStarTreeNodeConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return typeof(RStarTreeNode) == objectType;
        }
        
        public override bool CanRead { get { return true; } }

        public override bool CanWrite { get { return true; } }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            JObject node = JObject.Load(reader);
            RStarTreeNode obj = ReadNode(node, serializer, null);
            
            return obj;
        }

        private RStarTreeNode ReadNode(JObject node, JsonSerializer serializer, RStarTreeNode parent)
        {
            int level;
            if(parent == null)
            {
                // For example, a root stored with V 2 gives children at level 1 and grandchildren
                // at level 0, which are the leaves.
                level = ReadLevel(node);
            }
            else
            {
                level = parent.Level - 1;
            }

            bool isLeaf = level == 0;

            RStarTreeNode rStarNode = new RStarTreeNode(parent, isLeaf, level);
            rStarNode.Extents = ReadExtents(node);

            JArray children = (JArray)node[CHILDREN_PROPERTY_NAME];
            foreach (JToken child in children)
            {
                if (isLeaf)
                {
                    // The open generic type passed here is ignored, since the leaf converter takes
                    // the concrete type from each item's stored name.
                    IRStarTreeData obj = (IRStarTreeData)new RStarLeafDataConverter().ReadJson(child.CreateReader(), typeof(RStarLeafData<>), null, serializer);
                    obj.Parent = rStarNode;

                    AddChild(rStarNode, obj);
                }
                else
                {
                    // Inner children are read by recursion, not through the serializer, so they
                    // are expected without a V key.
                    RStarTreeNode child2 = ReadNode((JObject)child, serializer, rStarNode);
                    AddChild(rStarNode, child2);
                }
            }

            return rStarNode;
        }

        private int ReadLevel(JObject node)
        {
            return node[LEVEL_PROPERTY_NAME].ToObject<int>();
        }

        private MapRect ReadExtents(JObject node)
        {
            return node[EXTENTS_PROPERTY_NAME].ToObject<MapRect>();
        }
        
        private void AddChild(RStarTreeNode node, IRStarTreeData child)
        {
            node.Children.Add(child);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            RStarTreeNode node = (RStarTreeNode)value;
                       
            JObject outputObj = new JObject();

            // Only a parentless node records its level, so only such a node can be read back on
            // its own.
            if (node.Parent == null)
            {
                outputObj.Add(LEVEL_PROPERTY_NAME, node.Level);
            }
            
            JObject extentsObj = JObject.FromObject(node.Extents, serializer);
            
            outputObj.Add(EXTENTS_PROPERTY_NAME, extentsObj);

            WriteChildren(node, outputObj, serializer);
                        
            outputObj.WriteTo(writer);
        }

        private void WriteChildren(RStarTreeNode node, JObject outputObj, JsonSerializer serializer)
        {
            JArray childArray = new JArray();
            foreach(IRStarTreeData child in node.Children)
            {
                childArray.Add(JObject.FromObject(child, serializer));
            }
            outputObj.Add(CHILDREN_PROPERTY_NAME, childArray);
        }

        #region Property Names

        private string LEVEL_PROPERTY_NAME = "V";
        private string CHILDREN_PROPERTY_NAME = "C";
        private string EXTENTS_PROPERTY_NAME = "E";

        #endregion

    }
}
