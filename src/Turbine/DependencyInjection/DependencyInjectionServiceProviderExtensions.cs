using System;
using System.Reflection;

namespace Turbine.DependencyInjection {

    /// <summary>
    /// Provides convenience extension methods for IServiceProvider.
    /// </summary>
    public static class DependencyInjectionServiceProviderExtensions {

        /// <summary>
        /// Inject all property with a DependencyAttribute.
        /// </summary>
        public static IServiceProvider InjectPropertyDependencies(this IServiceProvider serviceProvider, object target, bool allowNonPublic = false) {
            // Each helper returns the provider so injection calls can be chained.
            DependencyInjectionUtils.InjectPropertyDependencies(serviceProvider, target, allowNonPublic);
            return serviceProvider;
        }

        /// <summary>
        /// Inject all properties that match the specified filter.
        /// </summary>
        public static IServiceProvider InjectProperties(this IServiceProvider serviceProvider, object target, Func<object, PropertyInfo, bool> propertyFilter = null, bool allowNonPublic = false) {
            DependencyInjectionUtils.InjectProperties(serviceProvider, target, propertyFilter, allowNonPublic);
            return serviceProvider;
        }

        /// <summary>
        /// Inject all method with a DependencyAttribute.
        /// </summary>
        public static IServiceProvider InjectMethodDependencies(this IServiceProvider serviceProvider, object target, bool allowNonPublic = false) {
            DependencyInjectionUtils.InjectMethodDependencies(serviceProvider, target, allowNonPublic);
            return serviceProvider;
        }

        /// <summary>
        /// Inject all methods that match the specified filter.
        /// </summary>
        public static IServiceProvider InjectMethods(IServiceProvider serviceProvider, object target, Func<object, MethodInfo, bool> methodFilter = null, bool allowNonPublic = false) {
            DependencyInjectionUtils.InjectMethods(serviceProvider, target, methodFilter, allowNonPublic);
            return serviceProvider;
        }

        /// <summary>
        /// Inject all methods and properties marked with DependencyAttribute.
        /// </summary>
        public static IServiceProvider InjectDependencies(this IServiceProvider serviceProvider, object target, bool allowNonPublic = false) {
            DependencyInjectionUtils.InjectDependencies(serviceProvider, target, allowNonPublic);
            return serviceProvider;
        }

    }
}
