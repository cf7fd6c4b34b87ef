/*
 * Event data naming an advertisement type and whether it is available, both fixed when the object
 * is created.
 */
using System;

namespace Turbine.Advertisement
{
    public class AdvertisementAvailableEventArgs : EventArgs
    {
        public AdvertisementType AdType { get; }
        public bool IsAvailable { get; }

        public AdvertisementAvailableEventArgs(
            AdvertisementType adType,
            bool isAvailable)
        {
            this.AdType = adType;
            this.IsAvailable = isAvailable;
        }
    }
}
