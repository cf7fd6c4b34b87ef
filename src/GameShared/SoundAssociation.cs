/*
 * Links the named sound slots of one resource to sound DataIDs, filled from worksheet columns
 * whose headers match the WorksheetField pattern. An association with no entries is left out of
 * the output. Verify checks every entry names a sound in SoundTable.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace GameShared
{
    [JsonObject(MemberSerialization = MemberSerialization.OptOut)]
    public class SoundAssociation : StaticDataObject
    {
        public SoundAssociation()
        {
        }

        [JsonProperty]
        [WorksheetField(@"{{SFX (.*)}}", true)]
        public Dictionary<string, DataID> SoundProperties { get; set; }

        /// <summary>
        /// Exclude sound associations without any sounds from the compiled output
        /// </summary>
        public override bool Exclude()
        {
            // An empty dictionary excludes the entry outright; otherwise the base class decides.
            if(this.SoundProperties.Count == 0)
            {
                return true;
            }

            return base.Exclude();
        }

        public override void Verify(ErrorCollector ec)
        {
            base.Verify(ec);
            SoundNotEmptyAndExistsInSoundTable(ec);
        }

        /// <summary>
        /// An entry with an empty DID name adds a "must not be empty" error and skips the lookup. A
        /// non-empty name not found in SoundTable adds a "does not exist" error.
        /// </summary>
        private void SoundNotEmptyAndExistsInSoundTable(ErrorCollector ec)
        {
            SoundTable soundTable = StaticDataProvider.Get<SoundTable>();

            foreach(KeyValuePair<string, DataID> prop in this.SoundProperties)
            {
                if(string.IsNullOrEmpty(prop.Value.Name))
                {
                    ec.Add(string.Format("SFX {0} must not be empty", prop.Key));
                }
                else
                {
                    Sound sound = soundTable.GetSound(prop.Value);
                    if (sound == null)
                    {
                        ec.Add(string.Format("{0} sound does not exist in the SoundTable.json.", prop.Value.Name));
                    }
                }
            }
        }
    }

}
