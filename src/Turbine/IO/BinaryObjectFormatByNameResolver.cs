/*
 * Resolves a binary format from a type name by turning the name into a Type and passing that to
 * the injected type-based resolver.
 */
using System;

namespace Turbine.IO
{
    public class BinaryObjectFormatByNameResolver : IBinaryObjectFormatByNameResolver
    {
        public IBinaryObjectFormatResolver BinaryObjectFormatResolver { get; }

        public BinaryObjectFormatByNameResolver(IBinaryObjectFormatResolver binaryObjectFormatResolver)
        {
            Guard.Argument.IsNotNull(binaryObjectFormatResolver, nameof(binaryObjectFormatResolver));
            this.BinaryObjectFormatResolver = binaryObjectFormatResolver;
        }

        public IBinaryObjectFormat GetBinaryObjectFormat(string typeName)
        {
            // Type.GetType returns null for a name it cannot resolve, so an unknown name and a
            // type with no registered format both yield null.
            var type = Type.GetType(typeName);
            if (type == null)
            {
                return null;
            }
            return BinaryObjectFormatResolver.GetBinaryObjectFormat(type);
        }
    }
}
