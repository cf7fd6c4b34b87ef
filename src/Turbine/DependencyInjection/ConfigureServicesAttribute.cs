using System;
using Turbine.Reflection;

namespace Turbine.DependencyInjection {

    /// <summary>
    /// Method attribute indicating that a method is a service configuration method.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public class ConfigureServicesAttribute : MemberGroupAttribute {

        /// <summary>
        /// Marks a method as a service configuration method; grouping behaviour comes from
        /// MemberGroupAttribute.
        /// </summary>
        public ConfigureServicesAttribute() {
        }
    }
}
