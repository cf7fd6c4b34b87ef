namespace Turbine.DependencyInjection
{
    using System;
    using System.Text;

    /// <summary>
    /// Exception representing a service resolution request failure.
    /// </summary>
    public class ResolveFailedException : Exception
    {
        /// <summary>
        /// The requested service type that was attempted.
        /// </summary>
        public Type TypeRequested { get; }

        /// <summary>
        /// The requested service registration name.
        /// </summary>
        public string NameRequested { get; }

        /// <summary>
        /// Construct a new service resolution failure exception.
        /// </summary>
        /// <param name="typeRequested">THe requested service type.</param>
        /// <param name="nameRequested">The requested service name. Can optionally be null.</param>
        /// <param name="innerException">The service failure exception that is inner to this one. Optional.</param>
        public ResolveFailedException(Type typeRequested, string nameRequested = null, Exception innerException = null)
            : base(CreateMessage(typeRequested, nameRequested, innerException), innerException)
        {
            TypeRequested = typeRequested;
            NameRequested = nameRequested;
        }

        private static string CreateMessage(Type typeRequested, string nameRequested, Exception innerException)
        {
            // The guard runs here because the base constructor call needs the message before the
            // constructor body can run.
            Guard.Argument.IsNotNull(typeRequested, nameof(typeRequested));

            var stringBuilder = new StringBuilder();
            // The inner exception is accepted but not included in the message; it is only
            // reachable through InnerException. A null or empty name is shown as "(none)".
            stringBuilder.AppendFormat("Failed to resolve \"{0}\" with name \"{1}\".", typeRequested, FormatName(nameRequested));
            return stringBuilder.ToString();
        }

        private static string FormatName(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return "(none)";
            }
            return name;
        }
    }
}
