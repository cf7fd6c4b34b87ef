/*
 * Holds one reward: a required, non-empty reward name, an amount, and a placement name that stays
 * null when not given.
 */
using static Turbine.Guard;
namespace Turbine.Advertisement
{
    public class RewardInfo
    {
        public string PlacementName { get; }
        public string RewardName { get; private set; }
        public double RewardCount { get; private set; }

        public RewardInfo(string rewardName, double rewardCount, string placementName = null)
        {
            Argument.IsNotNullOrEmpty(rewardName, nameof(rewardName));

            this.PlacementName = placementName;
            this.RewardName = rewardName;
            this.RewardCount = rewardCount;
        }
    }
}
