/*
 * Resolves a sound for a resource and a slot key in two steps: it finds the resource's association
 * by ID, then looks up that key's DataID in SoundTable.
 */
using Newtonsoft.Json;

namespace GameShared
{
    /// <summary>
    /// Contains all sound associations in the game
    /// </summary>
    [JsonObject(MemberSerialization = MemberSerialization.OptOut)]
    public class SoundAssociationTable : StaticDataObjectTable<SoundAssociation>
    {
        /// <summary>
        /// Returns null when the resource has no association, when the key is missing, or when
        /// SoundTable has no such sound.
        /// </summary>
        public Sound GetSoundAssociationForID(DataID resourceID, string key)
        {
            SoundAssociation sound;
            if (Objects.TryGetValue(resourceID.ID, out sound))
            {
                return GetSoundFromSoundTable(sound, key);
            }
            return null;
        }

        private static Sound GetSoundFromSoundTable(SoundAssociation soundAssociation, string key)
        {
            if (soundAssociation.SoundProperties.ContainsKey(key))
            {
                SoundTable soundTable = StaticDataProvider.Get<SoundTable>();
                return soundTable.GetSound(soundAssociation.SoundProperties[key]);
            }

            return null;
        }
    }
}
