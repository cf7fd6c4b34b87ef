/*
 * Converts a closed RStarTree<> to a JSON object with the tree's type name under T, its element
 * count under C and its root node under R. Count and Root are reached by reflection, so their
 * accessors may be non-public, but the tree type must declare both with setters. Reading builds
 * the tree with its parameterless constructor and then sets Count and Root from the stored values;
 * the count is taken as stored, not recomputed from the nodes. The root goes through the caller's
 * serializer in both directions, so any RStarTreeNode converter registered on it decides the node
 * layout.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Reflection;
using Turbine;

namespace GameShared.Map
{
    public class RStarTreeConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            Type info = objectType.GetTypeInfo();
            return info.IsGenericType && objectType.GetGenericTypeDefinition() == typeof(RStarTree<>);
        }

        public override bool CanRead { get { return true; } }

        public override bool CanWrite { get { return true; } }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            JObject treeObject = JObject.Load(reader);
            
            Type treeType = GetType(treeObject, objectType);
            // For example, when RStarTree<A> is expected but the stored name resolves to nothing
            // or to an unrelated type, reading stops with JsonSerializationException instead of
            // building the wrong tree.
            if (treeType == null || !objectType.IsAssignableFrom(treeType))
                throw new JsonSerializationException("Stored tree type does not match the expected type.");
            int count = GetCount(treeObject);

            // No constructor arguments are passed, so the stored type needs a parameterless
            // constructor.
            object treeObj = Activator.CreateInstance(treeType);

            Type treeInfo = treeType.GetTypeInfo();

            System.Reflection.PropertyInfo countProperty = treeInfo.GetProperty("Count", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            // Count is set before the root is read, and the two values are not checked against
            // each other.
            countProperty.SetValue(treeObj, count);

            RStarTreeNode root = GetRoot(treeObject, serializer);
            System.Reflection.PropertyInfo rootProperty = treeInfo.GetProperty("Root", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            rootProperty.SetValue(treeObj, root);

            return treeObj;
        }

        private Type GetType(JObject treeObject, Type objectType)
        {
            string typeName = treeObject[TYPE_PROPERTY_NAME].ToObject<string>();
            // The stored name carries no assembly, so the expected type is taken when the name is
            // its own; Type.GetType alone finds only types of this assembly and the core library.
            return typeName == objectType.ToString() ? objectType : Type.GetType(typeName);
        }

        private int GetCount(JObject treeObject)
        {
            return treeObject[COUNT_PROPERTY_NAME].ToObject<int>();
        }

        private RStarTreeNode GetRoot(JObject treeObject, JsonSerializer serializer)
        {
            return treeObject[ROOT_PROPERTY_NAME].ToObject<RStarTreeNode>(serializer);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            Type treeType = value.GetType();

            JObject treeObject = new JObject();
            treeObject.Add(TYPE_PROPERTY_NAME, treeType.ToString());

            Type treeInfo = treeType.GetTypeInfo();

            System.Reflection.PropertyInfo countProperty = treeInfo.GetProperty("Count", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            // Count must be an int property, as the unboxing cast requires.
            int count = (int)countProperty.GetValue(value);
            treeObject.Add(COUNT_PROPERTY_NAME, count);

            System.Reflection.PropertyInfo rootProperty = treeInfo.GetProperty("Root", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            object root = rootProperty.GetValue(value);
            treeObject.Add(ROOT_PROPERTY_NAME, JObject.FromObject(root, serializer));

            treeObject.WriteTo(writer);
        }

        #region Property Names

        private string TYPE_PROPERTY_NAME = "T";
        private string COUNT_PROPERTY_NAME = "C";
        private string ROOT_PROPERTY_NAME = "R";

        #endregion
    }
}
