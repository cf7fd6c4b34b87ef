using System;

namespace Turbine.Resources
{
    /// <summary>
    /// The base class for exceptions in the resources management subsystem.
    /// </summary>
    public class ResourcesException : Exception
    {
        /// <summary>
        /// Gets the resource IDs associated with the exception.
        /// </summary>
        public ResourceId[] ResourceIds { get; }

        /// <summary>
        /// Constructs an instance of this class.
        /// </summary>
        /// <param name="resourceIds">The resource IDs associated with the exception.</param>
        /// <param name="message">The exception message.</param>
        /// <param name="innerException">The inner exception.</param>
        public ResourcesException(ResourceId[] resourceIds, string message, Exception innerException = null)
            : base(message, innerException)
        {
            // The array is stored as given and is not copied; it may be null.
            this.ResourceIds = resourceIds;
        }
    }
}
