/*
 * Contract for an advertisement provider: callers check whether a type is supported and available,
 * show it through a promise that resolves with the rewards earned, query total credits, and listen
 * for availability and credit changes.
 */
using System;
using System.Collections.Generic;
using Turbine.Threading.Deferrable;

namespace Turbine.Advertisement
{
    public interface IAdvertisementMediation
    {
        event EventHandler<AdvertisementAvailableEventArgs> AdvertisementAvailabilityChanged;
        event EventHandler<CreditsChangedEventArgs> CreditsChanged;

        bool IsAdvertisementSupported(AdvertisementType adType);
        bool IsAdvertisementAvailable(AdvertisementType adType, AdvertisementDisplayOptions advertisementOptions);

        IPromise<IEnumerable<RewardInfo>> ShowAdvertisementDeferred(
            AdvertisementType adType,
            AdvertisementDisplayOptions advertisementOptions);

        IPromise<int> GetTotalCredits();
    }
}
