/*
 * Supplies accessors only for Newtonsoft tokens. A JArray gets the shared element accessor, and a
 * JObject gets a property accessor bound to one name; any other input yields null. Properties are
 * never enumerated, because both listing methods return empty sequences.
 */
using System.Reflection;
using System.Collections.Generic;
using Turbine.Reflection;
using System.Linq;
using Newtonsoft.Json.Linq;
using System;

namespace Turbine.Json
{
    public class JsonAccessorProvider
        : IAccessorProvider
    {
        public static readonly IAccessorProvider Instance = new JsonAccessorProvider();


        public IElementAccessor GetElementAccessor(object instance)
        {
            // Only JArray qualifies, so JObject and JValue instances get no element accessor.
            if (instance is JArray)
            {
                return JsonElementAccessor.Instance;
            }

            return null;
        }

        public IPropertyAccessor GetPropertyAccessor(object instance, string propertyName, BindingFlags flags)
        {
            // A null instance gives a null type, which fails the exact-type check and so returns
            // null.
            Type instanceType = instance?.GetType();
            return GetPropertyAccessorByType(instanceType, propertyName, flags);
        }

        public IPropertyAccessor GetPropertyAccessorByType(Type instanceType, string propertyName, BindingFlags flags)
        {
            // This is an exact type comparison, so a JObject subclass does not match, and the
            // flags are ignored.
            if (instanceType == typeof(JObject))
            {
                // A new accessor is made per call and is not checked against the object's keys, so
                // a missing key only shows up later as Value.Undefined on read.
                return new JsonPropertyAccessor(propertyName);
            }

            return null;
        }

        public IEnumerable<PropertyDescription> GetProperties(object instance, BindingFlags flags)
        {
            return Enumerable.Empty<PropertyDescription>();
        }

        public IEnumerable<PropertyDescription> GetPropertiesByType(Type instanceType, BindingFlags flags)
        {
            return Enumerable.Empty<PropertyDescription>();
        }
    }
}
