/*
 * Bootstrapper exception raised for a version that is not enabled.
 */
namespace Turbine.Client
{
    using System;

    public class VersionNotEnabledException : ClientBootstrapperException
    {
        /// <summary>
        /// Without a message, version "1.2" gives the text: Version "1.2" is not enabled.
        /// </summary>
        public VersionNotEnabledException(string version, string message = null, Exception innerException = null)
            : base(message ?? string.Format("Version \"{0}\" is not enabled.", version), innerException)
        {
        }
    }
}
