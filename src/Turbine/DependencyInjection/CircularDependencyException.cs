using System;

using Turbine;

namespace Turbine.DependencyInjection {
    /// <summary>
    /// Thrown by various Turbine systems when a circular dependency is detected during dependency resolution.
    /// </summary>
    public class CircularDependencyException : Exception {

        /// <summary>
        /// Gets the type that was originally requested when the circular dependency was detected.
        /// </summary>
        public Type RequestedType { get; }

        /// <summary>
        /// Gets the circular dependant type that was found.
        /// </summary>
        public Type CircularDependencyType { get; }
        /// <summary>
        /// Gets the type requested by the dependency when it resolved the circular dependency.
        /// </summary>
        public Type CircularDependencyRequestedType { get; }

        /// <summary>
        /// Constructs a new <see cref="CircularDependencyException"/> using the specified dependency information.
        /// </summary>
        public CircularDependencyException(Type requestedType, Type circularDependencyType, Type circularDependencyRequestedType) : base(BuildMessage(requestedType, circularDependencyType, circularDependencyRequestedType)) {
            // The base constructor has already run BuildMessage, which applies the same checks, so
            // a null argument fails there first.
            Guard.Argument.IsNotNull(requestedType, nameof(requestedType));
            Guard.Argument.IsNotNull(circularDependencyType, nameof(circularDependencyType));
            Guard.Argument.IsNotNull(circularDependencyRequestedType, nameof(circularDependencyRequestedType));

            this.RequestedType = requestedType;
            this.CircularDependencyType = circularDependencyType;
            this.CircularDependencyRequestedType = circularDependencyRequestedType;
        }

        /// <summary>
        /// Static because it runs inside the base constructor call, before the instance's
        /// properties are assigned.
        /// </summary>
        private static string BuildMessage(Type requestedType, Type circularDependencyType, Type circularDependencyRequestedType) {
            Guard.Argument.IsNotNull(requestedType, nameof(requestedType));
            Guard.Argument.IsNotNull(circularDependencyType, nameof(circularDependencyType));
            Guard.Argument.IsNotNull(circularDependencyRequestedType, nameof(circularDependencyRequestedType));

            return string.Format("A circular dependency was encountered while attempting to build an instance of \"{0}\". The type that triggered the circular dependency was \"{1}\" when attempting to resolve \"{2}\".", requestedType, circularDependencyType, circularDependencyRequestedType);
        }
    }
}
