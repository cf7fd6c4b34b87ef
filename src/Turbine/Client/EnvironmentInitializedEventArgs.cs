/*
 * Event data for environment initialization, holding a static data version and a settable list of
 * promises.
 */
namespace Turbine.Client
{
    using System;
    using System.Collections.Generic;
    using Turbine.Threading.Deferrable;

    public class EnvironmentInitializedEventArgs : EventArgs
    {
        public string StaticDataVersion
        {
            get;
            set;
        }

        public IList<IPromise> Promises
        {
            get;
            set;
        }

        public EnvironmentInitializedEventArgs(string staticDataversion = null, IList<IPromise> promises = null)
        {
            StaticDataVersion = staticDataversion;
            // A null list is replaced with a new empty list, so Promises is never null right after
            // construction.
            Promises = promises ?? new List<IPromise>();
        }
    }
}
