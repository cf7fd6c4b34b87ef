using System;
using System.Linq;
using System.Reflection;

namespace Turbine
{
    /// <summary>
    /// Type checks the worksheet import and the error mapping use on the types they handle.
    /// </summary>
    public static class TypeInfoExtensions
    {
        /// <summary>
        /// The reflection view of a type; on this runtime that is the type itself.
        /// </summary>
        public static Type GetTypeInfo(Type type)
        {
            return type;
        }

        /// <summary>
        /// True when a value of type <paramref name="from"/> can be cast to <paramref name="to"/>:
        /// by reference or boxing conversion, or by a conversion operator one of the two declares.
        /// </summary>
        public static bool IsCastableTo(this Type from, Type to)
        {
            if (to.IsAssignableFrom(from))
            {
                return true;
            }
            return from.GetMethods(BindingFlags.Public | BindingFlags.Static)
                .Concat(to.GetMethods(BindingFlags.Public | BindingFlags.Static))
                .Any(m => (m.Name == "op_Implicit" || m.Name == "op_Explicit")
                    && m.ReturnType == to
                    && m.GetParameters().Length == 1
                    && m.GetParameters()[0].ParameterType == from);
        }

        /// <summary>
        /// True when <paramref name="type"/>, one of its base types or one of its interfaces is
        /// built from the open generic <paramref name="genericType"/>, e.g. Dictionary&lt;,&gt;
        /// against IDictionary&lt;,&gt;.
        /// </summary>
        public static bool IsAssignableToGenericType(this Type type, Type genericType)
        {
            for (Type current = type; current != null; current = current.BaseType)
            {
                if (current.IsGenericType && current.GetGenericTypeDefinition() == genericType)
                {
                    return true;
                }
            }
            return type.GetInterfaces().Any(i => i.IsGenericType && i.GetGenericTypeDefinition() == genericType);
        }
    }
}
