/*
 * Holds all banner houses, reports unless exactly one is the default player house, and returns
 * that house's banner, which BannerDesc and the banner tables use as their fallback.
 */
using Newtonsoft.Json;

namespace GameShared
{
    /// <summary>
    /// Contains all available banner houses in the game
    /// </summary>
    [JsonObject(MemberSerialization = MemberSerialization.OptOut)]
    public class BannerHouseTable : StaticDataObjectTable<BannerHouse>
    {
        public override void Verify(ErrorCollector ec)
        {
            base.Verify(ec);
            {
                // Counts at most one default, and every further default adds an error. Two
                // defaults give one error, and none gives the "No player default" error.
                int defaultsFound = 0;
                foreach (var house in Objects)
                {
                    if (house.Value.DefaultPlayer == true)
                    {
                        if (defaultsFound == 0)
                        {
                            defaultsFound++;
                        }
                        else
                        {
                            ec.Add("Multiple player defaults found, this is not allowed");
                        }
                    }
                }

                if (defaultsFound == 0)
                {
                    ec.Add("No player default found, this is not allowed");
                }
            }
        }

        /// <summary>
        /// Returns the BannerDesc of the first house flagged DefaultPlayer, or null when no house
        /// is flagged.
        /// </summary>
        public BannerDesc GetDefaultPlayerBanner()
        {
            foreach (var house in Objects)
            {
                if (house.Value.DefaultPlayer == true)
                {
                    return house.Value.BannerDesc;
                }
            }
            return null;
        }
    }
}
