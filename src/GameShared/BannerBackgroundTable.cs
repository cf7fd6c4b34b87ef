/*
 * Holds all banner backgrounds, turns a saved integer into a background DataID for BannerDesc, and
 * reports any saved value that two backgrounds share.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace GameShared
{
    /// <summary>
    /// Contains all available banner backgrounds in the game
    /// </summary>
    [JsonObject(MemberSerialization = MemberSerialization.OptOut)]
    public class BannerBackgroundTable : StaticDataObjectTable<BannerBackground>, IAssetBundleManifestGenerator
    {
        /// <summary>
        /// Starts from the background of the default player banner in BannerHouseTable. The first
        /// background whose Value matches replaces it and ends the scan, so an unused value such as
        /// 42 returns the default background.
        /// </summary>
        public DataID GetDIDForValue(int value)
        {
            DataID bannerBackgroundDID = StaticDataProvider.Get<BannerHouseTable>().GetDefaultPlayerBanner().Background;
            foreach (BannerBackground bannerBG in this.Values)
            {
                if (bannerBG.Value == value)
                {
                    bannerBackgroundDID = bannerBG.DID;
                    break;
                }
            }
            return bannerBackgroundDID;
        }

        public override void Verify(ErrorCollector ec)
        {
            base.Verify(ec);

            // Check for duplicate save values
            Dictionary<int, string> bannerIDtoName = new Dictionary<int, string>();
            // Each saved value belongs to the first background that claimed it, so every later
            // background with the same value adds one error naming both.
            foreach (BannerBackground bg in Values)
            {
                string otherBackgoundUsingID = null;
                if (bannerIDtoName.TryGetValue(bg.Value, out otherBackgoundUsingID))
                {
                    ec.Add($"Duplicate Value detected: Both [{otherBackgoundUsingID}] and [{bg.DID.Name}] use saved value [{bg.Value}]. These must be unique!");
                }
                else
                {
                    bannerIDtoName.Add(bg.Value, bg.DID.Name);
                }
            }
        }
    }
}
