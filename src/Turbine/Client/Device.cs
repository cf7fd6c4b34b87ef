/*
 * Immutable description of a device: product, platform, location and whether it is supported.
 */
namespace Turbine.Client
{
    public class Device 
    {
        public string Product
        {
            get;
        }

        public string Platform
        {
            get;
        }

        public string Location
        {
            get;
        }

        public bool IsSupported
        {
            get;
        }

        public Device(string product, string platform, string location, bool isSupported = true)
        {
            Product = product;
            Platform = platform;
            Location = location;
            // A device counts as supported unless false is passed.
            IsSupported = isSupported;
        }
    }
}
