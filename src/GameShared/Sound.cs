/*
 * Describes one sound: a file name tagged for the GeneratedSoundBundle asset bundle, a mixer
 * group, an optional scene association and a music suppression setting. Verify adds an error when
 * the file name is null or empty, and ToString prints the file name and mixer group.
 */
using Newtonsoft.Json;
using System;

namespace GameShared
{
    [JsonObject(MemberSerialization = MemberSerialization.OptOut)]
    public class Sound : StaticDataObject
    {
        [AssetBundle("GeneratedSoundBundle")]
        [JsonProperty]
        [WorksheetField("Filename")]
        public string Filename { get; set; }

        [JsonProperty]
        [WorksheetField("MixerGroup")]
        public String MixerGroup { get; private set; }

        /// <summary>
        /// SoundTable.GetMusic compares this text exactly against a game mode to choose the music.
        /// </summary>
        [JsonProperty]
        [WorksheetField("SceneAssociation", true)]
        public string SceneAssociation { get; private set; }

        /// <summary>
        /// StringEnumConverter writes this enum to JSON as its member name, such as "Suppress",
        /// rather than as a number.
        /// </summary>
        [JsonProperty]
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        [WorksheetField("SuppressMusic", true)]
        public SuppressionType SuppressMusic { get; private set; }

        public enum SuppressionType
        {
            Defer,
            Suppress,
            NoSuppress,
            Always,
            Never,
        }

        public override void Verify(ErrorCollector ec)
        {
            base.Verify(ec);
            VerifyFilename(ec);
        }

        private void VerifyFilename(ErrorCollector ec)
        {
            if (string.IsNullOrEmpty(Filename))
            {
                ec.Add("Filename cannot be null or empty!");
            }
        }

        public override string ToString()
        {
            return string.Format("Audiofile {0}, Bus ({1})", this.Filename, this.MixerGroup);
        }
    }
}
