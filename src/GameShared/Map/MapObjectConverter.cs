/*
 * Writes any IMapObject as a small JSON object holding its runtime type name, extents and type ID,
 * and reads it back by resolving that name to a type and calling its constructor with the ID and
 * extents. WriteProperties and CreateMapObj are virtual, so a subclass can add keys while reusing
 * the protected load and add helpers. The keys T, E and D are the same in both directions.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using Turbine;

namespace GameShared.Map
{
    public class MapObjectConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType.IsAssignableTo<IMapObject>();
        }

        public override bool CanRead
        {
            get
            {
                return true;
            }
        }

        public override bool CanWrite
        {
            get
            {
                return true;
            }
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            JObject jsonObj = JObject.Load(reader);

            // The type to build comes from the stored T key, so objectType and existingValue are
            // ignored here.
            object obj = CreateMapObj(jsonObj);

            return obj;
        }

        protected virtual object CreateMapObj(JObject jsonObj)
        {
            string typeName = jsonObj[TYPE_PROPERTY_NAME].ToObject<string>();
            // The stored name has no assembly part, so Type.GetType finds it only in the calling
            // assembly or the core library. The type also needs a public constructor taking a
            // DataID and a MapRect.
            Type objectType = Type.GetType(typeName);

            MapRect extents = LoadExtents(jsonObj);

            DataID id = LoadID(jsonObj);

            return Activator.CreateInstance(objectType, id, extents);
        }

        protected MapRect LoadExtents(JObject jsonObj)
        {
            return jsonObj[EXTENTS_PROPERTY_NAME].ToObject<MapRect>();
        }

        protected DataID LoadID(JObject jsonObj)
        {
            long rawID = jsonObj[ID_PROPERTY_NAME].ToObject<long>();

            // Only the raw long ID is stored, so the full DataID is looked up again through the
            // current DataIDService on read.
            DataID id = DataIDService.Current.GetDataIDByID(rawID);

            return id;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            IMapObject obj = (IMapObject)value;

            JObject jsonObj = new JObject();

            WriteProperties(jsonObj, obj);

            jsonObj.WriteTo(writer);
        }

        protected virtual void WriteProperties(JObject jsonObj, IMapObject obj)
        {
            AddType(jsonObj, obj);

            AddExtents(jsonObj, obj);

            AddID(jsonObj, obj);
        }

        protected void AddType(JObject jsonObj, IMapObject obj)
        {
            jsonObj.Add(TYPE_PROPERTY_NAME, obj.GetType().ToString());
        }

        protected void AddExtents(JObject jsonObj, IMapObject obj)
        {
            jsonObj.Add(EXTENTS_PROPERTY_NAME, JObject.FromObject(obj.Extents));
        }

        protected void AddID(JObject jsonObj, IMapObject obj)
        {
            jsonObj.Add(ID_PROPERTY_NAME, obj.TypeID.ID);
        }

        #region Property Names

        private string TYPE_PROPERTY_NAME = "T";
        private string EXTENTS_PROPERTY_NAME = "E";
        private string ID_PROPERTY_NAME = "D";

        #endregion
    }
}
