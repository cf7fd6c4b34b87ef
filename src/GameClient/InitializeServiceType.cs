/*
 * Wraps one Type in a public, writable field that the constructor sets.
 */
using System;

namespace GameClient
{
    public class InitializeServiceType
    {
        public Type ServiceType;

        public InitializeServiceType(Type serviceType)
        {
            this.ServiceType = serviceType;
        }
    }
}
