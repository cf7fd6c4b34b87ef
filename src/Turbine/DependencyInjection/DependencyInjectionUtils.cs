using System;
using System.Linq;
using System.Reflection;
using Turbine.Reflection;

namespace Turbine.DependencyInjection {
    /// <summary>
    /// Provides service provider based utility methods for injecting dependencies in to components programmatically.
    /// </summary>
    public static class DependencyInjectionUtils {

        /// <summary>
        /// Instance members only; static members are never injected.
        /// </summary>
        static BindingFlags GetBindingFlags(bool allowNonPublic) {
            var searchBindingFlags = BindingFlags.Instance | BindingFlags.Public;
            if (allowNonPublic) {
                searchBindingFlags = searchBindingFlags | BindingFlags.NonPublic;
            }
            return searchBindingFlags;
        }

        /// <summary>
        /// Inherited attributes are included. The target parameter is there only to match the
        /// filter delegate signature.
        /// </summary>
        static bool HasDependencyProperty(object target, MemberInfo memberInfo) {
            return memberInfo.GetCustomAttributes(true).OfType<DependencyAttribute>().Any();
        }

        /// <summary>
        /// Injects all properties marked with DependencyAttribute.
        /// </summary>
        /// <param name="serviceProvider">The service provider to check for dependencies.</param>
        /// <param name="target">The target object for which to inspect for matching properties.</param>
        /// <param name="allowNonPublic">If true then non-public properties will also be checked for their dependencies.</param>
        public static void InjectPropertyDependencies(IServiceProvider serviceProvider, object target, bool allowNonPublic = false) {
            InjectProperties(serviceProvider, target, HasDependencyProperty, allowNonPublic);
        }

        /// <summary>
        /// Injects all properties that matches the specified filter.
        /// </summary>
        /// <param name="serviceProvider">The service provider to check for dependencies.</param>
        /// <param name="target">The target object for which to inspect for matching properties.</param>
        /// <param name="propertyFilter">A filter function that returns true for properties that should be subject to a dependency injection attempt.</param>
        /// <param name="allowNonPublic">If true then non-public properties will also be checked for their dependencies.</param>
        public static void InjectProperties(IServiceProvider serviceProvider, object target, Func<object, PropertyInfo, bool> propertyFilter = null, bool allowNonPublic = false) {
            Guard.Argument.IsNotNull(serviceProvider, nameof(serviceProvider));
            Guard.Argument.IsNotNull(target, nameof(target));

            // Only writable properties whose setter is visible under allowNonPublic are used; a
            // filter of null selects every writable property.
            foreach (var setterProperty in target.GetType().GetTypeInfo().GetProperties(GetBindingFlags(allowNonPublic))
                .Where(propertyInfo => propertyInfo.CanWrite && (propertyFilter == null || propertyFilter(target, propertyInfo)))
                .Select(propertyInfo => new { propertyInfo, setter = propertyInfo.GetSetMethod(allowNonPublic) })
                .Where(a => a.setter != null)
                .Select(a => a.setter)) {
                // Resolving the setter's parameters and invoking it are left to InjectAndInvoke.
                setterProperty.InjectAndInvoke(target, serviceProvider);
            }
        }

        /// <summary>
        /// Injects all methods marked with DependencyAttribute.
        /// </summary>
        /// <param name="serviceProvider">The service provider to check for dependencies.</param>
        /// <param name="target">The target object for which to inspect for matching methods.</param>
        /// <param name="allowNonPublic">If true then non-public methods will also be checked for their dependencies.</param>
        public static void InjectMethodDependencies(IServiceProvider serviceProvider, object target, bool allowNonPublic = false) {
            InjectMethods(serviceProvider, target, HasDependencyProperty, allowNonPublic);
        }

        /// <summary>
        /// Injects all methods that matches the specified filter.
        /// </summary>
        /// <param name="serviceProvider">The service provider to check for dependencies.</param>
        /// <param name="target">The target object for which to inspect for matching methods.</param>
        /// <param name="methodFilter">A filter function that returns true for methods that should be subject to a dependency injection attempt.</param>
        /// <param name="allowNonPublic">If true then non-public methods will also be checked for their dependencies.</param>
        public static void InjectMethods(IServiceProvider serviceProvider, object target, Func<object, MethodInfo, bool> methodFilter = null, bool allowNonPublic = false) {
            Guard.Argument.IsNotNull(serviceProvider, nameof(serviceProvider));
            Guard.Argument.IsNotNull(target, nameof(target));

            // With a null filter every instance method, including inherited public ones, is passed
            // to InjectAndInvoke.
            foreach (var methodInfo in target.GetType().GetTypeInfo().GetMethods(GetBindingFlags(allowNonPublic))
                .Where(methodInfo => (methodFilter == null || methodFilter(target, methodInfo)))) {

                methodInfo.InjectAndInvoke(target, serviceProvider);
            }
        }

        /// <summary>
        /// Injects all properties and methods marked with DependencyAttribute.
        /// </summary>
        /// <param name="serviceProvider">The service provider to check for dependencies.</param>
        /// <param name="target">The target object for which to inspect for property and method dependencies.</param>
        /// <param name="allowNonPublic">If true then non-public members will be checked for their dependencies.</param>
        public static void InjectDependencies(IServiceProvider serviceProvider, object target, bool allowNonPublic = false) {
            // Properties are injected before methods, so marked methods can rely on the injected
            // properties.
            InjectPropertyDependencies(serviceProvider, target, allowNonPublic);
            InjectMethodDependencies(serviceProvider, target, allowNonPublic);
        }
    }
}
