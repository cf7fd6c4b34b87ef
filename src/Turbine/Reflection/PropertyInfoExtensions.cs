using Turbine.Collections;
using System.Reflection;

namespace Turbine.Reflection
{
    /// <summary>
    ///     Extensions for <see cref="PropertyInfo" />.
    /// </summary>
    public static class PropertyInfoExtensions
    {
        /// <summary>
        ///     Determines if a property is an indexer.
        /// </summary>
        /// <returns>
        ///     True if the property has indexer parameters.
        /// </returns>
        /// <param name="propertyInfo">A <see cref="PropertyInfo"/> instance.</param>
        public static bool IsIndexer(this PropertyInfo propertyInfo)
        {
            Guard.Argument.IsNotNull(propertyInfo, "propertyInfo");

            // Any index parameter makes it an indexer, for example this[int] or this[string, int].
            return propertyInfo.GetIndexParameters().Length > 0;
        }

        /// <summary>
        ///     Gets a value indicating whether a property has a public getter or setter.
        /// </summary>
        /// <returns>
        ///     True if the property has a public getter or setter; otherwise, false.
        /// </returns>
        /// <param name="propertyInfo">A <see cref="PropertyInfo"/> instance.</param>
        public static bool IsPublic(this PropertyInfo propertyInfo)
        {
            Guard.Argument.IsNotNull(propertyInfo, "propertyInfo");

            // The no-argument GetGetMethod and GetSetMethod return only public accessors, so a
            // private-only accessor reads as null and yields false.
            return propertyInfo.GetGetMethod()?.IsPublic == true || propertyInfo.GetSetMethod()?.IsPublic == true;
        }

        /// <summary>
        ///     Gets a value indicating whether a property is virtual.
        /// </summary>
        /// <returns>
        ///     True if the property is virtual; otherwise, false.
        /// </returns>
        /// <param name="propertyInfo">A <see cref="PropertyInfo"/> instance.</param>
        public static bool IsVirtual(this PropertyInfo propertyInfo)
        {
            Guard.Argument.IsNotNull(propertyInfo, "propertyInfo");

            // Only public accessors are inspected, so a virtual non-public accessor does not
            // count.
            return propertyInfo.GetGetMethod()?.IsVirtual == true || propertyInfo.GetSetMethod()?.IsVirtual == true;
        }

        /// <summary>
        ///     Gets the base implementation of the property, ignoring polymorphisms.
        /// </summary>
        /// <returns>
        ///     The base implementation of the property.
        /// </returns>
        /// <param name="propertyInfo">A <see cref="PropertyInfo"/> instance.</param>
        public static MethodInfo GetBaseDefinition(this PropertyInfo propertyInfo)
        {
            // Falls back to the setter when there is no public getter; it returns null when
            // neither public accessor exists.
            Guard.Argument.IsNotNull(propertyInfo, "propertyInfo");

            // Returns the base definition of an accessor method, not of the PropertyInfo itself.
            return propertyInfo.GetGetMethod()?.GetBaseDefinition() ?? propertyInfo.GetSetMethod()?.GetBaseDefinition();
        }

        /// <summary>
        /// Gets the value of the property of the specified object.
        /// </summary>
        /// <returns>
        /// If the property exists, the value of the property of the specified object; otherwise, null.
        /// </returns>
        /// <param name="propertyInfo">A <see cref="PropertyInfo"/> instance.</param>
        /// <param name="source">
        ///     The object whose property value will be returned.
        /// </param>
        /// <exception cref="TargetException">
        ///   The object does not match the target type, or a property is an instance property but obj is null.
        /// </exception>
        /// <exception cref="TargetParameterCountException">
        ///   The number of parameters in index does not match the number of parameters the indexed property takes.
        /// </exception>
        /// <exception cref="MethodAccessException">
        ///   There was an illegal attempt to access a private or protected method inside a class.
        ///   -or-
        ///   <paramref name="source"/> is null and the corresponding method is an instance method.
        /// </exception>
        public static object GetValue(this PropertyInfo propertyInfo, object source)
        {
            Guard.Argument.IsNotNull(propertyInfo, "propertyInfo");

            // An empty index array, so this works only for non-indexed properties; indexers throw
            // TargetParameterCountException.
            return propertyInfo.GetValue(source, ArrayUtils<object>.Empty);
        }

        /// <summary>
        /// Sets the property value of a specified object.
        /// </summary>
        /// <param name="propertyInfo">A <see cref="PropertyInfo"/> instance.</param>
        /// <param name="source">
        ///     The object whose property value will be returned.
        /// </param>
        /// <param name="value">
        ///     The new property value.
        /// </param>
        /// <exception cref="TargetException">
        ///   The method is neither declared nor inherited by the class of <paramref name="source"/>.
        ///   -or-
        ///   A static constructor was invoked, but <paramref name="source"/> is null.
        /// </exception>
        /// <exception cref="TargetParameterCountException">
        ///   The number of parameters in <paramref name="value"/> does not match the number of parameters the indexed method takes.
        /// </exception>
        /// <exception cref="MethodAccessException">
        ///   There was an illegal attempt to access a private or protected method inside a class.
        ///   -or-
        ///   <paramref name="source"/> is null and the corresponding method is an instance method.
        /// </exception>
        public static void SetValue(this PropertyInfo propertyInfo, object source, object value)
        {
            Guard.Argument.IsNotNull(propertyInfo, "propertyInfo");

            // An empty index array, so this is for non-indexed properties only.
            propertyInfo.SetValue(source, value, ArrayUtils<object>.Empty);
        }
    }
}
