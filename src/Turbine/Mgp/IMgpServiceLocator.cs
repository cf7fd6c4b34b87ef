/*
 * Maps service-name strings to endpoint URIs that can be read and replaced.
 */
namespace Turbine.Mgp
{
    using System;
    using System.Collections.Generic;

    public interface IMgpServiceLocator
    {
        ICollection<string> RegisteredServices { get; }

        Uri this[string serviceName] { get; set; }
    }
}
