/*
 * Holds a banner's five design parts (background, sigil and three colors) as static-data IDs, each
 * paired with the record resolved from its table, and raises a property change through SetProperty
 * for every ID and record. Setting an ID looks up its record and assigns it right away, but only
 * while a service provider is present. Three higher-level setters feed the parts: BannerDID copies
 * a house banner's design, BannerDescription applies a given description, and BannerConfig first
 * parses a string into a description. All three end in SetBannerDataFromDescription, which assigns
 * each ID in turn, and through it each record.
 */
using Turbine;
using Turbine.ComponentModel;
using UnityEngine;
using GameClient;
using GameShared;
using Newtonsoft.Json;
using Turbine.Bindings;
using Turbine.Logging;
using Turbine.Unity;

namespace GameClient
{
    /// <summary>
    /// Bindable banner state. Each DataID property also resolves its static-data record so the view
    /// can bind to either.
    /// </summary>
    public class BannerData : NotificationMonoBehaviour
    {
        public DataID Sigil
        {
            get
            {
                return this.sigil;
            }
            set
            {
                this.SetProperty<DataID>(ref this.sigil, value, "Sigil");
                // The record lookup is skipped when no service provider exists, so the ID can be
                // set without static data loaded. The matching Data property then keeps its old
                // value.
                if (ServiceProvider.Current != null)
                {
                    // The lookup reads back through the Sigil getter, so it uses the ID that was
                    // just stored.
                    SigilData = StaticDataProvider.Get<BannerSigilTable>().Get(Sigil);
                }
            }
        }

        /// <summary>
        /// The Sigil setter writes this after each change. Assigning it directly leaves Sigil as it
        /// was, so the two can disagree.
        /// </summary>
        public BannerSigil SigilData
        {
            get
            {
                return this.sigilData;
            }
            set
            {
                this.SetProperty<BannerSigil>(ref this.sigilData, value, "SigilData");
            }
        }

        public DataID SigilColor
        {
            get
            {
                return this.sigilColor;
            }
            set
            {
                this.SetProperty<DataID>(ref this.sigilColor, value, "SigilColor");
                // This is the same guard as Sigil's. Without a service provider, SigilColorData
                // keeps its previous record.
                if (ServiceProvider.Current != null)
                {
                    // The sigil color comes from BannerColorTable, the same table used for the
                    // primary and secondary colors.
                    SigilColorData = StaticDataProvider.Get<BannerColorTable>().Get(SigilColor);
                }
            }
        }

        public BannerColor SigilColorData
        {
            get
            {
                return this.sigilColorData;
            }
            set
            {
                this.SetProperty<BannerColor>(ref this.sigilColorData, value, "SigilColorData");
            }
        }

        /// <summary>
        /// Background is the only member here that carries the JsonProperty attribute. The other
        /// parts and their records have none.
        /// </summary>
        [JsonProperty]
        public DataID Background
        {
            get
            {
                return this.background;
            }
            set
            {
                this.SetProperty<DataID>(ref this.background, value, "Background");
                if (ServiceProvider.Current != null)
                {
                    // Backgrounds resolve through their own table, BannerBackgroundTable, rather
                    // than the color or sigil tables.
                    BackgroundData = StaticDataProvider.Get<BannerBackgroundTable>().Get(Background);
                }
            }
        }

        public BannerBackground BackgroundData
        {
            get
            {
                return this.backgroundData;
            }
            set
            {
                this.SetProperty<BannerBackground>(ref this.backgroundData, value, "BackgroundData");
            }
        }

        public DataID PrimaryColor
        {
            get
            {
                return this.primaryColor;
            }
            set
            {
                this.SetProperty<DataID>(ref this.primaryColor, value, "PrimaryColor");
                if (ServiceProvider.Current != null)
                {
                    PrimaryColorData = StaticDataProvider.Get<BannerColorTable>().Get(PrimaryColor);
                }
            }
        }

        public BannerColor PrimaryColorData
        {
            get
            {
                return this.primaryColorData;
            }
            set
            {
                this.SetProperty<BannerColor>(ref this.primaryColorData, value, "PrimaryColorData");
            }
        }

        public DataID SecondaryColor
        {
            get
            {
                return this.secondaryColor;
            }
            set
            {
                this.SetProperty<DataID>(ref this.secondaryColor, value, "SecondaryColor");
                if (ServiceProvider.Current != null)
                {
                    SecondaryColorData = StaticDataProvider.Get<BannerColorTable>().Get(SecondaryColor);
                }
            }
        }

        public BannerColor SecondaryColorData
        {
            get
            {
                return this.secondaryColorData;
            }
            set
            {
                this.SetProperty<BannerColor>(ref this.secondaryColorData, value, "SecondaryColorData");
            }
        }

        /// <summary>
        /// Assigns every part, so each resolved record is refreshed together with its ID.
        /// </summary>
        public void SetBannerDataFromDescription(BannerDesc bannerDesc)
        {
            // Parts are assigned Background first and SigilColor last. BannerDesc names the three
            // colors ColorPrimary, ColorSecondary and ColorSigil, which map to PrimaryColor,
            // SecondaryColor and SigilColor here.
            Background = bannerDesc.Background;
            Sigil = bannerDesc.Sigil;
            PrimaryColor = bannerDesc.ColorPrimary;
            SecondaryColor = bannerDesc.ColorSecondary;
            SigilColor = bannerDesc.ColorSigil;
        }

        public DataID BannerDID
        {
            get 
            {
                return bannerDID;
            }
            set
            { 
                this.SetProperty<DataID>(ref this.bannerDID, value, "BannerDID");
                // DataID.Invalid clears the ID without touching the parts. Any other ID copies
                // that house banner's design into them.
                if (this.bannerDID != DataID.Invalid)
                {
                    // The house record is looked up by the new ID, and its BannerDesc supplies all
                    // five parts.
                    BannerHouse bannerHouse = StaticDataProvider.Get<BannerHouseTable>().Get(BannerDID);
                    SetBannerDataFromDescription(bannerHouse.BannerDesc);
                }
            }
        }

        public BannerDesc BannerDescription
        {
            get
            {
                return bannerDescription;
            }
            set
            {
                this.SetProperty<BannerDesc>(ref this.bannerDescription, value, "BannerDescription");
                // Assigning null only clears the stored description and leaves the current parts
                // in place.
                if (bannerDescription != null)
                {
                    // Like BannerDID, this reapplies all five parts through the individual
                    // setters, so each record is resolved again.
                    SetBannerDataFromDescription(bannerDescription);
                }
            }
        }

        public string BannerConfig
        {
            // Write-only. The string is parsed through BannerDesc and then applied like a
            // description.
            set
            {
                // The raw string is not stored. Only the parsed description is kept, through
                // BannerDescription.
                BannerDescription = new BannerDesc(value);
            }
        }

        // Private Members
        private DataID sigil;
        /// <summary>
        /// Each ID field is paired with the record field that follows it. bannerDID and
        /// bannerDescription only hold the last value given to their setters.
        /// </summary>
        private BannerSigil sigilData;
        private DataID sigilColor;
        private BannerColor sigilColorData;
        private DataID background;
        private BannerBackground backgroundData;
        private DataID primaryColor;
        private BannerColor primaryColorData;
        private DataID secondaryColor;
        private BannerColor secondaryColorData;
        private DataID bannerDID;
        private BannerDesc bannerDescription;




    }
}
