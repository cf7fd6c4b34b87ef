/*
 * Holds all sounds and finds one either by DataID or by scene association; both lookups return
 * null when nothing matches.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace GameShared
{
    /// <summary>
    /// Contains all available sounds in the game
    /// </summary>
    [JsonObject(MemberSerialization = MemberSerialization.OptOut)]
    public class SoundTable : StaticDataObjectTable<Sound>, IAssetBundleManifestGenerator
    {
        public Sound GetSound(DataID soundDID)
        {
            Sound sound;
            // The DataID is cast to long to match the table's keys.
            if (Objects.TryGetValue((long)soundDID, out sound))
            {
                return sound;
            }
            return null;
        }

        /// <summary>
        /// Returns the first sound whose SceneAssociation equals gameMode exactly, case included,
        /// and skips sounds that have no scene. When several match, the table's enumeration order
        /// decides which one is returned.
        /// </summary>
        public Sound GetMusic(string gameMode)
        {
            foreach (KeyValuePair<long, Sound> kvp in Objects)
            {
                if (!string.IsNullOrEmpty(kvp.Value.SceneAssociation) && kvp.Value.SceneAssociation.Equals(gameMode))
                {
                    return kvp.Value;
                }
            }
            return null;
        }

        public override void Verify(ErrorCollector ec)
        {
            base.Verify(ec);
        }
    }
}
