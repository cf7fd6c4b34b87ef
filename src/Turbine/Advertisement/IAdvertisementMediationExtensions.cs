/*
 * Shortcut extension methods that each fix one AdvertisementType and forward to
 * ShowAdvertisementDeferred, so callers need not pass the type themselves. Each first checks the
 * receiver through the guard, since an extension method can be called on a null reference without
 * the runtime throwing there. Options may be left out and are then passed on as null.
 */
using static Turbine.Guard;
using System.Collections.Generic;
using Turbine.Threading.Deferrable;

namespace Turbine.Advertisement
{
    public static class IAdvertisementMediationExtensions
    {
        public static IPromise<IEnumerable<RewardInfo>> ShowInterstitialDeferred(
            this IAdvertisementMediation advertisementMediation,
            AdvertisementDisplayOptions options = null)
        {
            Argument.IsNotNull(advertisementMediation, nameof(advertisementMediation));

            return advertisementMediation.ShowAdvertisementDeferred(AdvertisementType.Interstitial, options);
        }

        public static IPromise<IEnumerable<RewardInfo>> ShowOfferwallDeferred(
            this IAdvertisementMediation advertisementMediation,
            AdvertisementDisplayOptions options = null)
        {
            Argument.IsNotNull(advertisementMediation, nameof(advertisementMediation));

            return advertisementMediation.ShowAdvertisementDeferred(AdvertisementType.Offerwall, options);
        }

        public static IPromise<IEnumerable<RewardInfo>> ShowVideoDeferred(
            this IAdvertisementMediation advertisementMediation,
            AdvertisementDisplayOptions options = null)
        {
            Argument.IsNotNull(advertisementMediation, nameof(advertisementMediation));

            return advertisementMediation.ShowAdvertisementDeferred(AdvertisementType.Video, options);
        }
    }
}
