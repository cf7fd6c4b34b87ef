/*
 * Contract that takes the rewards from an advertisement of a given type and returns a promise of a
 * reward list.
 */
using System.Collections.Generic;
using Turbine.Threading.Deferrable;

namespace Turbine.Advertisement
{
    public interface IRewardValidator
    {
        IPromise<IEnumerable<RewardInfo>> ValidateReward(
            AdvertisementType advertisementType,
            IEnumerable<RewardInfo> rewardInfos);
    }
}
