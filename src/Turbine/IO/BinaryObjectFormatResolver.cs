/*
 * Looks up the binary format registered for an exact type in the supplied dictionary.
 */
using System;
using System.Collections.Generic;

namespace Turbine.IO
{
    public class BinaryObjectFormatResolver : IBinaryObjectFormatResolver
    {
        public BinaryObjectFormatResolver(IDictionary<Type, IBinaryObjectFormat> formats)
        {
            Guard.Argument.IsNotNull(formats, nameof(formats));
            this.formats = formats;
        }

        public IBinaryObjectFormat GetBinaryObjectFormat(Type sourceType)
        {
            // TryGetValue leaves objectFormat null when the type has no entry, so unregistered
            // types, including subclasses of registered ones, return null.
            formats.TryGetValue(sourceType, out var objectFormat);
            return objectFormat;
        }

        private IDictionary<Type, IBinaryObjectFormat> formats;
    }
}
