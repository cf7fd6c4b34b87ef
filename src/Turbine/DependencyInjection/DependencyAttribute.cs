using System;

namespace Turbine.DependencyInjection {
    /// <summary>
    /// Attribute that can be used to automatically inject a dependency on to a property or method of a component.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Method)]
    public class DependencyAttribute : Attribute {

        /// <summary>
        /// Marker only; the injection utilities look for it on properties and methods.
        /// </summary>
        public DependencyAttribute() {
        }
    }
}
