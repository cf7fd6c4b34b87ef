/*
 * Holds all banner colors, maps a saved integer to a color DataID with a fallback chosen by the
 * caller, and reports any saved value used by more than one color.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace GameShared
{
    /// <summary>
    /// Contains all available banner colors in the game
    /// </summary>
    [JsonObject(MemberSerialization = MemberSerialization.OptOut)]
    public class BannerColorTable : StaticDataObjectTable<BannerColor>
    {
        /// <summary>
        /// The fallback is a parameter because BannerDesc passes a different default for the
        /// primary, secondary and sigil colors. The first color whose Value matches replaces it.
        /// For example, value 5 with no color using 5 returns defaultDID unchanged.
        /// </summary>
        public DataID GetDIDForValue(int value, DataID defaultDID)
        {
            DataID bannerColorDID = defaultDID;
            foreach (BannerColor bannerColor in this.Values)
            {
                if (bannerColor.Value == value)
                {
                    bannerColorDID = bannerColor.DID;
                    break;
                }
            }
            return bannerColorDID;
        }

        public override void Verify(ErrorCollector ec)
        {
            base.Verify(ec);

            // Check for duplicate save values
            Dictionary<int, string> bannerIDtoName = new Dictionary<int, string>();
            foreach (BannerColor banner in Values)
            {
                string otherColorUsingID = null;
                if (bannerIDtoName.TryGetValue(banner.Value, out otherColorUsingID))
                {
                    ec.Add($"Duplicate Value detected: Both [{otherColorUsingID}] and [{banner.DID.Name}] use saved value [{banner.Value}]. These must be unique!");
                }
                else
                {
                    bannerIDtoName.Add(banner.Value, banner.DID.Name);
                }
            }
        }
    }
}
