/*
 * Holds the service-name to URI map behind IMgpServiceLocator. Lookups of a missing name throw one
 * of two exceptions, depending on whether any service has been registered. Keys use the default
 * string comparer, so "Feed" and "feed" are different services.
 */
namespace Turbine.Mgp
{
    using System;
    using System.Collections.Generic;

    public class MgpServiceLocator : IMgpServiceLocator
    {
        private IDictionary<string, Uri> serviceEndpoints = new Dictionary<string, Uri>();

        public MgpServiceLocator()
        {
        }

        public MgpServiceLocator(IDictionary<string, Uri> serviceEndpoints)
        {
            Guard.Argument.IsNotNull(serviceEndpoints, "serviceEndpoints");

            foreach (KeyValuePair<string, Uri> item in serviceEndpoints)
            {
                // Entries are copied through the indexer's setter, so the locator owns its own
                // dictionary.
                this[item.Key] = item.Value;
            }
        }

        /********************************************************************/

        public ICollection<string> RegisteredServices => this.serviceEndpoints.Keys;

        public Uri this[string serviceName]
        {
            get
            {
                if (!this.serviceEndpoints.TryGetValue(serviceName, out Uri uri))
                {
                    // With no entries at all, the NotPopulated exception separates a locator that
                    // was never filled from a name that is simply absent.
                    if (this.serviceEndpoints.Count == 0)
                    {
                        throw new MgpServiceNotPopulatedException(MgpServiceError.Empty, serviceName);
                    }

                    throw new MgpServiceNotFoundException(MgpServiceError.Empty, serviceName);
                }

                return uri;
            }

            set
            {
                // This adds a new entry or replaces an existing one. A null Uri is stored as is
                // and later returned by the getter.
                this.serviceEndpoints[serviceName] = value;
            }
        }
    }
}
