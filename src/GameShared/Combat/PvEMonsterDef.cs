/*
 * Describes a PvE monster read from the Main worksheet: names of its text, icon, image and sprite
 * assets, an enabled flag and a score progression. The Icon and Image properties check that the
 * named asset exists and otherwise use the fallback monster's names from MonstersTable. Verify
 * requires a progression that exists in its table. GetExtraAssetsForBundling asks for each
 * non-fallback monster's image to go into a shared generated bundle.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Turbine;

namespace GameShared.Combat
{
    [JsonObject(MemberSerialization.OptIn)]
    public class PvEMonsterDef
        : StaticDataObject, IAssetBundleManifestExtraEntryGenerator
    {
        const string MONSTER_KEY = "Monster Key";
        const string FRIENDLY_NAME = "Friendly Name";

        public override string MainSheet
        {
            get { return "Main"; }
        }

        [JsonProperty]
        [WorksheetField(MONSTER_KEY)]
        new public DataID DID
        {
            get { return base.DID; }
            set { base.DID = value; }
        }

        [JsonProperty]
        [WorksheetField(FRIENDLY_NAME)]
        public string FriendlyName { get; private set; }

        [JsonProperty]
        [WorksheetField]
        public string Description { get; private set; }

        [JsonProperty("Icon")]
        [WorksheetField("Icon")]
        public string IconName { get; private set; }

        /// <summary>
        /// Returns the name of the icon for pve presentation. Verifies whether there is actually
        /// a file there in advance and returns the default icon if none found.
        /// </summary>
        public string Icon
        {
            get
            {
                // A missing asset switches to the FallbackMonster entry's IconName, which is
                // returned without its own existence check.
                if (AssetUtils.HasAsset(IconName))
                {
                    return IconName;
                }
                else
                {
                    var fallbackMonsterTypeDef = StaticDataProvider.Get<MonstersTable>().Get(ReservedDataID.FallbackMonster);
                    return fallbackMonsterTypeDef.IconName;
                }
            }
        }

        [JsonProperty("Image")]
        [WorksheetField("Image")]
        public string ImageName { get; private set; }

        /// <summary>
        /// Returns the name of the image to display. This is verified to exist first and a default image
        /// is returned if a custom one is not found.
        /// </summary>
        public string Image
        {
            get
            {
                // Uses the same fallback as Icon, but returns the fallback monster's ImageName.
                if(AssetUtils.HasAsset(ImageName))
                {
                    return ImageName;
                }
                else
                {
                    var fallbackMonsterTypeDef = StaticDataProvider.Get<MonstersTable>().Get(ReservedDataID.FallbackMonster);
                    return fallbackMonsterTypeDef.ImageName;
                }
            }
        }

        [JsonProperty]
        [WorksheetField]
        public string Sprite { get; private set; }

        [JsonProperty]
        [WorksheetField]
        public bool Enabled { get; private set; }

        [JsonProperty("EventScoreProgression")]
        [WorksheetField("Event Score Progression")]
        public DataID EventScoreProgression { get; private set; }

        [JsonProperty("DensityMap")]
        [WorksheetField("Density Map")]
        public string DensityMapName { get; private set; }

        public override void ReadFromExcelWorksheet(WorksheetReader reader, ErrorCollector ec)
        {
            base.ReadFromExcelWorksheet(reader, ec);
        }

        public override void Verify(ErrorCollector ec)
        {
            base.Verify(ec);

            // A progression is required, and DataID.Invalid means none was given, which is
            // reported.
            if (EventScoreProgression != DataID.Invalid)
            {
                var eventScoreProgressionTable = StaticDataProvider.Get<EventScoreProgressionTable>();
                var eventScoreProgression = eventScoreProgressionTable.Get<long>(EventScoreProgression);
                if (eventScoreProgression == null)
                {
                    ec.Add(string.Format("unable to find progression {0}", EventScoreProgression.Name));
                }
                else
                {
                    // Errors from the progression check are collected under a child context
                    // labelled with the progression name.
                    ProgressionVerifier.VerifyNonZeroAndNonDecreasingProgression(eventScoreProgression, ec.Call(string.Format("Progression {0}", EventScoreProgression.Name)));
                }
            }
            else
            {
                ec.Add("event score progression is required");
            }
        }

        public IEnumerable<KeyValuePair<string, string>> GetExtraAssetsForBundling()
        {
            // The fallback monster and monsters with no image name add nothing. In that case the
            // result is null rather than an empty list, so callers must test for null.
            if (DID != ReservedDataID.FallbackMonster && this.ImageName != null)
            {
                var retVal = new List<KeyValuePair<string,string>>();
                // Each pair holds the asset name and the bundle it goes into.
                retVal.Add(new KeyValuePair<string, string>(this.ImageName, "GeneratedMonsterBundle"));
                return retVal;
            }
            else
            {
                return null;
            }
        }
    }
}
