/*
 * Holds a player's banner as five DataIDs: background, sigil, and primary, secondary and sigil
 * colors. It converts them to and from a comma-separated string of saved Values in that order. The
 * string constructor resolves each number through its table and falls back to the default player
 * banner from BannerHouseTable, and ToString maps each DataID back to its Value. The worksheet
 * constructor builds a banner for BannerHouse, and Verify checks that each DataID exists in its
 * table.
 */
using Newtonsoft.Json;
using System.Linq;
using Turbine.ComponentModel;

namespace GameShared
{
    /// <summary>
    /// Defines a Banner the Player can create and use.
    /// </summary>
    [JsonObject(MemberSerialization = MemberSerialization.OptOut)]
    public class BannerDesc : NotificationObject, System.IEquatable<BannerDesc>
    {
        /// <summary>
        /// Each member's position is the index of its number in the saved string, and ToString
        /// writes the numbers in the same order.
        /// </summary>
        private enum BannerConfigIndex
        {
            Background,
            Sigil,
            ColorPrimary,
            ColorSecondary,
            ColorSigil,
        }

        /// <summary>
        /// Set only when a non-empty saved string could not be read; the banner then holds the
        /// default values.
        /// </summary>
        public bool InvalidConfiguration = false;

        private DataID background;
        private DataID sigil;
        private DataID colorPrimary;
        private DataID colorSecondary;
        private DataID colorSigil;

        public BannerDesc()
        {

        }

        /// <summary>
        /// Splits on commas and parses each piece as an int. Five numbers are needed, and any after
        /// the fifth are ignored. For "3,7,1,2,9", the background is looked up by 3, the sigil by
        /// 7, and the colors by 1, 2 and 9. A value missing from its table becomes the default
        /// banner's part.
        /// </summary>
        public BannerDesc(string savedValues)
        {
            try
            {
                var SV = savedValues.Split(',').Select(int.Parse).ToList();
                this.Background = StaticDataProvider.Get<BannerBackgroundTable>().GetDIDForValue(SV[(int)BannerConfigIndex.Background]);
                this.Sigil = StaticDataProvider.Get<BannerSigilTable>().GetDIDForValue(SV[(int)BannerConfigIndex.Sigil]);
                // Before each color lookup the matching part of the default banner is read, so
                // each color falls back to its own default.
                DataID defaultBannerColor = StaticDataProvider.Get<BannerHouseTable>().GetDefaultPlayerBanner().ColorPrimary;
                this.ColorPrimary = StaticDataProvider.Get<BannerColorTable>().GetDIDForValue(SV[(int)BannerConfigIndex.ColorPrimary], defaultBannerColor);
                defaultBannerColor = StaticDataProvider.Get<BannerHouseTable>().GetDefaultPlayerBanner().ColorSecondary;
                this.ColorSecondary = StaticDataProvider.Get<BannerColorTable>().GetDIDForValue(SV[(int)BannerConfigIndex.ColorSecondary], defaultBannerColor);
                defaultBannerColor = StaticDataProvider.Get<BannerHouseTable>().GetDefaultPlayerBanner().ColorSigil;
                this.ColorSigil = StaticDataProvider.Get<BannerColorTable>().GetDIDForValue(SV[(int)BannerConfigIndex.ColorSigil], defaultBannerColor);
            }
            catch
            {
                // A null string, a non-number or fewer than five pieces throws. Any exception
                // resets all five parts to the default banner.
                this.SetToDefault();
                // A null or empty string counts as no saved banner, so only a non-empty string
                // that could not be read marks the configuration invalid.
                if (!string.IsNullOrEmpty(savedValues))
                {
                    this.InvalidConfiguration = true;
                }
            }
        }

        [JsonProperty]
        public DataID Background
        {
            get { return this.background; }
            set { this.SetProperty(ref this.background, value, "Background"); }
        }

        [JsonProperty]
        public DataID Sigil
        {
            get { return this.sigil; }
            set { this.SetProperty(ref this.sigil, value, "Sigil"); }
        }

        [JsonProperty]
        public DataID ColorPrimary
        {
            get { return this.colorPrimary; }
            set { this.SetProperty(ref this.colorPrimary, value, "ColorPrimary"); }
        }

        [JsonProperty]
        public DataID ColorSecondary
        {
            get { return this.colorSecondary; }
            set { this.SetProperty(ref this.colorSecondary, value, "ColorSecondary"); }
        }

        [JsonProperty]
        public DataID ColorSigil
        {
            get { return this.colorSigil; }
            set { this.SetProperty(ref this.colorSigil, value, "ColorSigil"); }
        }

        /// <summary>
        /// Copies all five DataIDs from the house flagged as default player, going through the
        /// property setters.
        /// </summary>
        public void SetToDefault()
        {
            BannerDesc defaultBanner = StaticDataProvider.Get<BannerHouseTable>().GetDefaultPlayerBanner();
            this.Background = defaultBanner.Background;
            this.Sigil = defaultBanner.Sigil;
            this.ColorPrimary = defaultBanner.ColorPrimary;
            this.ColorSecondary = defaultBanner.colorSecondary;
            this.ColorSigil = defaultBanner.ColorSigil;
        }

        /// <summary>
        /// The caller supplies the column names, and BannerHouse passes its own constants. Each
        /// cell is read with GetStringNotNull and turned into a DataID with GetOrCreate.
        /// </summary>
        public BannerDesc(WorksheetReader reader,
            string H_BACKGROUND,
            string H_COLORPRIMARY,
            string H_COLORSECONDARY,
            string H_SIGIL,
            string H_COLORSIGIL)
        {
            this.Background = DataID.GetOrCreate(reader.GetStringNotNull(H_BACKGROUND));
            this.Sigil = DataID.GetOrCreate(reader.GetStringNotNull(H_SIGIL));
            this.ColorPrimary = DataID.GetOrCreate(reader.GetStringNotNull(H_COLORPRIMARY));
            this.ColorSecondary = DataID.GetOrCreate(reader.GetStringNotNull(H_COLORSECONDARY));
            this.ColorSigil = DataID.GetOrCreate(reader.GetStringNotNull(H_COLORSIGIL));
        }

        /// <summary>
        /// Adds one error for each DataID missing from its table; the three colors are each checked
        /// against BannerColorTable.
        /// </summary>
        public void Verify(ErrorCollector ec)
        {
            BannerBackgroundTable bannerBackgroundTable = StaticDataProvider.Get<BannerBackgroundTable>();
            if (bannerBackgroundTable.Get((long)this.Background) == null)
            {
                ec.Add("Background is not in the Banner Background Table");
            }

            BannerSigilTable bannerSigilTable = StaticDataProvider.Get<BannerSigilTable>();
            if (bannerSigilTable.Get((long)this.Sigil) == null)
            {
                ec.Add("Sigil is not in the Banner Sigil Table");
            }

            BannerColorTable bannerColorTable = StaticDataProvider.Get<BannerColorTable>();
            if (bannerColorTable.Get((long)this.ColorPrimary) == null)
            {
                ec.Add("Primary Color is not in the Banner Color Table");
            }

            if (bannerColorTable.Get((long)this.ColorSecondary) == null)
            {
                ec.Add("Secondary Color is not in the Banner Color Table");
            }

            if (bannerColorTable.Get((long)this.ColorSigil) == null)
            {
                ec.Add("Sigil Color is not in the Banner Color Table");
            }
        }

        /// <summary>
        /// Reverses the string constructor: each DataID is looked up in its table and its Value is
        /// written, giving for example "3,7,1,2,9". Each DataID must be in its table to yield a
        /// Value.
        /// </summary>
        public override string ToString()
        {
            int backValue = StaticDataProvider.Get<BannerBackgroundTable>().Get((long)this.Background).Value;
            int sigilValue = StaticDataProvider.Get<BannerSigilTable>().Get((long)this.Sigil).Value;
            int primaryValue = StaticDataProvider.Get<BannerColorTable>().Get((long)this.ColorPrimary).Value;
            int secondaryValue = StaticDataProvider.Get<BannerColorTable>().Get((long)this.ColorSecondary).Value;
            int sigilColorValue = StaticDataProvider.Get<BannerColorTable>().Get((long)this.ColorSigil).Value;
            return string.Format("{0},{1},{2},{3},{4}", backValue, sigilValue, primaryValue, secondaryValue, sigilColorValue);
        }

        /// <summary>
        /// Two banners are equal when all five DataIDs compare equal with ==; InvalidConfiguration
        /// is not compared.
        /// </summary>
        public bool Equals(BannerDesc other)
        {
            if(this.Background == other.Background &&
                this.Sigil == other.Sigil &&
                this.ColorPrimary == other.ColorPrimary &&
                this.ColorSecondary == other.ColorSecondary &&
                this.ColorSigil == other.ColorSigil)
            {
                return true;
            }

            return false;
        }
    }
}
