using System.Reflection;
using System.Linq;
using SystemException = System.Exception;
using System;

namespace Turbine.Reflection
{
    /// <summary>
    ///     Utilities to work with methods.
    /// </summary>
    public static class MethodUtils 
    {
        /// <summary>
        ///  Invokes an entire group of methods.
        /// </summary>
        /// <typeparam name="T">
        ///     The type of attribute the methods should be decorated with.
        /// </typeparam>
        /// <param name="parameters">
        ///     The parameters to pass to all the group methods.
        /// </param>
        public static void InvokeGroup<T>(params object[] parameters)
        {
            // A null group name matches every method carrying the attribute, regardless of its
            // Group value.
            InvokeNamedGroup(typeof(T), null /*groupName*/, parameters);
        }

        public static void InvokeNamedGroup<T>(string groupName, params object[] parameters)
        {
            InvokeNamedGroup(typeof(T), groupName, parameters);
        }

        public static void InvokeGroup(Type groupAttributeType, string group, params object[] parameters)
        {
            // The group argument is passed on as the group name, so this overload runs only the
            // methods of that named group.
            InvokeNamedGroup(groupAttributeType, group, parameters);
        }

        public static void InvokeNamedGroup(Type groupAttributeType, string groupName, params object[] parameters)
        {
            // Scans every static method in every loaded assembly, so the cost grows with the
            // loaded code. GetTypes throws if a type in any assembly cannot be loaded. The cast
            // throws unless the attribute type derives from MemberGroupAttribute, and
            // SingleOrDefault throws when one method carries the attribute twice.
            var groupedMethods = 
                from assembly           in AppDomain.CurrentDomain.GetAssemblies()
                from type               in assembly.GetTypes()
                from method             in type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static)
                let enableAttribute     = ((MemberGroupAttribute)method.GetCustomAttributes(groupAttributeType, true).SingleOrDefault())
                where enableAttribute   != null && (groupName == null || (enableAttribute.Group != null && enableAttribute.Group.Equals(groupName)))
                orderby enableAttribute.Priority ascending
                select method;

            foreach (var method in groupedMethods)
            {
                // Methods whose parameter count differs are skipped silently; parameter types are
                // not checked, so a type mismatch surfaces as an exception from Invoke.
                if (method.GetParameters().Length == parameters.Length)
                {
                    method.Invoke(null, parameters);
                }
            }
        }
    }
}
