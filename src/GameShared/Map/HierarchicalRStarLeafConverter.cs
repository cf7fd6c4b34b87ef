using System;
using Newtonsoft.Json;
using System.Reflection;
using Newtonsoft.Json.Linq;
using Turbine;

namespace GameShared.Map
{
    /// <summary>
    /// A JsonConverter for <see cref="HierarchicalRStarLeaf"/>
    /// </summary>
	public class HierarchicalRStarLeafConverter : JsonConverter
	{
        /// <summary>
        /// The name of the JSON property that represents the leaf's contents
        /// </summary>
        private const string CONTENTS_PROPERTY_NAME = "C";

        /// <summary>
        /// The name of the JSON property that represents the leaf's extents
        /// </summary>
        private const string EXTENTS_PROPERTY_NAME = "E";

        /// <summary>
        /// The name of the JSON property that represents a referenced leaf's ID
        /// </summary>
        private const string REFERENCE_ID_PROPERTY_NAME = "R";

        /// <summary>
        /// The name of the JSON property that represents the leaf's contents type.
        /// </summary>
		private const string TYPE_PROPERTY_NAME = "T";

        /// <summary>
        /// Determines whether this instance can convert the specified object type.
        /// </summary>
        /// <param name="objectType">The object type.</param>
        /// <returns>
        ///   <c>true</c> if this instance can convert the specified object type; otherwise, <c>false</c>.
        /// </returns>
		public override bool CanConvert(Type objectType)
		{
			// Covers the base type and every subclass, so this one converter handles both direct
			// and reference leaves.
			return objectType.IsAssignableTo<HierarchicalRStarLeaf>();
		}

        /// <summary>
        /// Gets a value indicating whether this instance can read.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance can read; otherwise, <c>false</c>.
        /// </value>
		public override bool CanRead
		{
			get { return true; }
		}

        /// <summary>
        /// Gets a value indicating whether this instance can write.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance can write; otherwise, <c>false</c>.
        /// </value>
		public override bool CanWrite
		{
			get { return true; }
		}

        /// <summary>
        /// Reads the json for the given <see cref="HierarchicalRStarLeaf"/>
        /// </summary>
        /// <param name="reader">The JSON reader.</param>
        /// <param name="objectType">Type of the object.</param>
        /// <param name="existingValue">The existing value of the object being read.</param>
        /// <param name="serializer">The calling serializer.</param>
        /// <returns>
        /// The deserialized leaf.
        /// </returns>
		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			// Direct leaf JSON is {"T": leaf type name, "C": contents}; reference leaf JSON is
			// {"E": extents, "R": id}.
			JObject jObject = JObject.Load(reader);
			HierarchicalRStarLeaf leaf = null;
			// The presence of "R" alone decides the kind, so a direct leaf must never carry an "R"
			// property.
			if(IsLeaf(jObject))
			{
				Type leafType = GetType(jObject);
				Type leafTypeInfo = leafType.GetTypeInfo();
				// Assumes the leaf type is generic, with the contents type as its first type
				// argument.
				object contents = GetContents(jObject, serializer, leafTypeInfo.GetGenericArguments()[0]);
				// The leaf type needs a public constructor that takes the contents as its only
				// argument.
				leaf = (HierarchicalRStarLeaf) Activator.CreateInstance(leafType, contents);
			}
			else
			{
				MapRect extents = GetExtents(jObject);
				long referenceID = GetReferenceID(jObject);
				leaf = new HierarchicalRStarReferenceLeaf(extents, referenceID);
			}

			return leaf;
		}

        /// <summary>
        /// Determines whether the leaf is actual leaf data instead of a reference.
        /// </summary>
        /// <param name="jsonObj">The json object of the leaf</param>
        /// <returns>True if the leaf is actual leaf data</returns>
		private bool IsLeaf(JObject jsonObj)
		{
			JToken refID;
			return !jsonObj.TryGetValue(REFERENCE_ID_PROPERTY_NAME, out refID);
		}

        /// <summary>
        /// Determines the contents type of the leaf.
        /// </summary>
        /// <param name="jsonObj">The json object of the leaf</param>
        /// <returns>The contents type</returns>
		private Type GetType(JObject jsonObj)
		{
			string typeStr = jsonObj[TYPE_PROPERTY_NAME].ToObject<string>();
			// The name comes from Type.ToString() without an assembly name, so Type.GetType
			// resolves it only from the calling assembly or the core library. Unresolved names and
			// types outside the leaf hierarchy are rejected.
			Type type = Type.GetType(typeStr);
			if(type == null || !type.IsAssignableTo<HierarchicalRStarLeaf>())
			{
				throw new JsonSerializationException(string.Format("Unsupported leaf type: {0}", typeStr));
			}

			return type;
		}

        /// <summary>
        /// Determines what the extents of the leaf are.
        /// </summary>
        /// <param name="jsonObj">The json object of the leaf</param>
        /// <returns>The extents of the leaf.</returns>
		private MapRect GetExtents(JObject jsonObj)
		{
			return jsonObj[EXTENTS_PROPERTY_NAME].ToObject<MapRect>();
		}

        /// <summary>
        /// Determines the reference ID of this leaf.
        /// </summary>
        /// <param name="jsonObj">The json object of the leaf</param>
        /// <returns>Returns the ID of this reference leaf</returns>
		private long GetReferenceID(JObject jsonObj)
		{
			return jsonObj[REFERENCE_ID_PROPERTY_NAME].ToObject<long>();
		}

        /// <summary>
        /// Deserializes the contents of the leaf.
        /// </summary>
        /// <param name="jsonObj">The json object of the leaf</param>
        /// <param name="serializer">The calling JSON serializer.</param>
        /// <param name="type">The type to deserialize.</param>
        /// <returns></returns>
		private object GetContents(JObject jsonObj, JsonSerializer serializer, Type type)
		{
			JToken contents = jsonObj[CONTENTS_PROPERTY_NAME];
			// Contents are read with the calling serializer, so its converters and settings apply.
			return serializer.Deserialize(contents.CreateReader(), type);
		}


        /// <summary>
        /// Writes the specified object to json.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <param name="value">The value.</param>
        /// <param name="serializer">The serializer.</param>
		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			HierarchicalRStarLeaf leaf = (HierarchicalRStarLeaf) value;
			JObject jsonObj = new JObject();
			if(leaf.IsLeafData)
			{
				// Direct leaves write no extents; on read they are rebuilt from their contents
				// alone.
				Type valueType = value.GetType();
				jsonObj.Add(TYPE_PROPERTY_NAME, valueType.ToString());
				
				Type typeInfo = valueType.GetTypeInfo();
				// Read by reflection because the base leaf type has no typed Contents. The
				// property may be non-public, but it must exist.
				PropertyInfo contentsProperty = typeInfo.GetProperty("Contents", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				object contentsValue = contentsProperty.GetValue(value);
				// JObject.FromObject requires contents that serialize to a JSON object, not to a
				// primitive or an array.
				jsonObj.Add(CONTENTS_PROPERTY_NAME, JObject.FromObject(contentsValue));
			}
			else
			{
				HierarchicalRStarReferenceLeaf reference = (HierarchicalRStarReferenceLeaf) leaf;
				// Extents must also serialize to a JSON object; GetExtents reads it back as a
				// MapRect.
				jsonObj.Add(EXTENTS_PROPERTY_NAME, JObject.FromObject(reference.Extents));
				jsonObj.Add(REFERENCE_ID_PROPERTY_NAME, reference.ID);
			}

			jsonObj.WriteTo(writer);
		}
	}
}
