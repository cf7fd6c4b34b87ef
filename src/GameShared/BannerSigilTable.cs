/*
 * Holds all banner sigils, maps a saved integer back to a sigil DataID with the default player
 * banner's sigil as the fallback, and reports any saved value that two sigils share.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace GameShared
{
    /// <summary>
    /// Contains all available banner sigils in the game
    /// </summary>
    [JsonObject(MemberSerialization = MemberSerialization.OptOut)]
    public class BannerSigilTable : StaticDataObjectTable<BannerSigil>, IAssetBundleManifestGenerator
    {
        /// <summary>
        /// Takes the default sigil first. The first sigil whose Value matches replaces it and stops
        /// the scan, so a value that no sigil uses returns the default banner's sigil.
        /// </summary>
        public DataID GetDIDForValue(int value)
        {
            DataID bannerSigilDID = StaticDataProvider.Get<BannerHouseTable>().GetDefaultPlayerBanner().Sigil;
            foreach (BannerSigil bannerSigil in this.Values)
            {
                if (bannerSigil.Value == value)
                {
                    bannerSigilDID = bannerSigil.DID;
                    break;
                }
            }
            return bannerSigilDID;
        }

        public override void Verify(ErrorCollector ec)
        {
            base.Verify(ec);

            // Sigils: Check for duplicate save values
            Dictionary<int, string> bannerIDtoName = new Dictionary<int, string>();
            // The first sigil holding a value owns it in the dictionary, and each later one with
            // that value adds an error naming both.
            foreach (BannerSigil sigil in Values)
            {
                string otherSigilUsingID = null;
                if (bannerIDtoName.TryGetValue(sigil.Value, out otherSigilUsingID))
                {
                    ec.Add($"Duplicate Value detected: Both [{otherSigilUsingID}] and [{sigil.DID.Name}] use saved value [{sigil.Value}]. These must be unique!");
                }
                else
                {
                    bannerIDtoName.Add(sigil.Value, sigil.DID.Name);
                }
            }
        }
    }
}
