/*
 * Gets and sets one named property on a JObject. A missing key reads as Value.Undefined, and
 * writing Value.Undefined removes the key, so absence round-trips. Nested objects and arrays pass
 * through as live tokens, while scalars become CLR values. Change tracking is offered only for
 * sources implementing INotifyPropertyChanged.
 */
using Turbine.Reflection;
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using Turbine.ComponentModel;
using Newtonsoft.Json.Linq;

namespace Turbine.Json
{
    public class JsonPropertyAccessor
        : IPropertyAccessor
    {
        public string PropertyName { get; }


        public JsonPropertyAccessor(string propertyName)
        {
            // Null or empty names are rejected, so every accessor names a concrete key.
            Guard.Argument.IsNotNullOrEmpty(propertyName, nameof(propertyName));
            
            PropertyName = propertyName;
        }


        public bool CanGetValue(object source)
        {
            return source is JObject;
        }

        public bool CanSetValue(object source)
        {
            return source is JObject;
        }

        public IEnumerable<Attribute> GetAttributes(object source)
        {
            return Enumerable.Empty<Attribute>();
        }

        public Type GetValueType(object source)
        {
            return typeof(object);
        }

        public object GetValue(object source)
        {
            // Callers are expected to check CanGetValue first; a non-JObject source throws
            // InvalidCastException here.
            JObject jObject = (JObject)source;

            JToken token;

            // A key that is absent reads as Undefined, but a key present with JSON null reads as
            // null.
            if (!jObject.TryGetValue(PropertyName, out token))
            {
                return Value.Undefined;
            }

            if (token is JArray || token is JObject)
            {
                return token;
            }

            return token.ToObject<object>();
        }

        public void SetValue(object source, object value)
        {
            JObject jObject = (JObject)source;

            // This is a reference comparison with the Undefined marker. Writing back what GetValue
            // returned for a missing key removes the key rather than storing anything.
            if (value == Value.Undefined)
            {
                jObject.Remove(PropertyName);
                
                return;
            }

            // Tokens are assigned as tokens, and other values are wrapped in a JValue, so a null
            // value stores a JSON null instead of removing the key.
            JToken token = value as JToken;

            if (token == null)
            {
                token = new JValue(value);
            }

            jObject[PropertyName] = token;
        }

        public IChangeToken CreateChangeToken(object source)
        {
            // A source without change notification gets ChangeToken.Never, so watchers of that
            // property are never notified.
            INotifyPropertyChanged inpc = source as INotifyPropertyChanged;

            if (inpc == null)
            {
                return ChangeToken.Never;
            }

            return new NotifyPropertyChangedToken(inpc, PropertyName);
        }
    }
}
