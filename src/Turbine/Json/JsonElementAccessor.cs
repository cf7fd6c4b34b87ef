/*
 * Reads and writes JArray items by integer index. Nested arrays and objects are handed out as live
 * tokens, and scalar tokens as plain CLR values. Every element is reported as gettable, settable
 * and of type object, without checking the index range.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using Turbine.Reflection;
using System;

namespace Turbine.Json
{
    public class JsonElementAccessor
        : ElementAccessor
    {
        public static readonly IElementAccessor Instance = new JsonElementAccessor();

        #region SEMANTIC OPERATIONS

        public override bool CanGetValue(object source, object[] indices)
        {
            return true;
        }

        public override bool CanSetValue(object source, object[] indices)
        {
            return true;
        }

        public override Type GetElementType(object source, object[] indices)
        {
            return typeof(object);
        }

        public override object GetValue(object source, object[] indices)
        {
            // Any other source throws InvalidCastException; JsonAccessorProvider hands this
            // accessor out only for JArray instances.
            JArray list = (JArray)source;

            // NB: We know there is always exactly one index. See IList<T>.Item[int index].
            int index = indices.OfType<int>().Single();

            JToken token = list[index];

            // Containers are returned as-is, so edits made through them change this array; a
            // scalar JValue comes back as its converted value rather than as a token.
            if (token is JArray || token is JObject)
            {
                return token;
            }

            return token.ToObject<object>();
        }

        public override void SetValue(object source, object[] indices, object value)
        {
            JArray list = (JArray)source;

            // NB: We know there is always exactly one index. See IList<T>.Item[int index].
            int index = indices.OfType<int>().Single();

            // Tokens are assigned as tokens, and any other value is wrapped in a JValue, so a null
            // value stores a JSON null. An index outside the array throws on assignment.
            JToken token = value as JToken;

            if (token == null)
            {
                token = new JValue(value);
            }

            list[index] = token;
        }

        #endregion
    }
}
