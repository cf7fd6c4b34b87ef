/*
 * Looks up a JSON format by exact source type in a caller-supplied map, returning null when none
 * is registered.
 */
using System;
using System.Collections.Generic;

namespace Turbine.Json
{
    public class JsonObjectFormatResolver
        : IJsonObjectFormatResolver
    {
        private IDictionary<Type, IJsonObjectFormat> formats;


        public JsonObjectFormatResolver(IDictionary<Type, IJsonObjectFormat> formats)
        {
            Guard.Argument.IsNotNull(formats, nameof(formats));
            
            // The dictionary is held by reference, so later changes the caller makes to it are
            // seen by lookups.
            this.formats = formats;
        }


        public IJsonObjectFormat GetJsonObjectFormat(Type sourceType)
        {
            IJsonObjectFormat format;
            // Keys match exactly, so a format registered for a base type or interface is not found
            // for a derived type.
            formats.TryGetValue(sourceType, out format);
            return format;
        }
    }
}
