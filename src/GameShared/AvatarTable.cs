/*
 * Collects avatars and turns a saved integer back into an avatar DataID, with the default avatar
 * as the fallback. Verify reports saved values that two avatars share, and it reports unless
 * exactly one avatar is the default; both lookups depend on these rules.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace GameShared
{
    [JsonObject(MemberSerialization = MemberSerialization.OptOut)]
    public class AvatarTable : StaticDataObjectTable<Avatar>, IAssetBundleManifestGenerator
    {
        /// <summary>
        /// Takes the default avatar's DID first, from the AvatarTable that StaticDataProvider
        /// holds. It then returns the DID of the first avatar whose Value matches. For example, a
        /// value of 7 that no avatar uses yields the default avatar's DID.
        /// </summary>
        public DataID GetDIDForValue(int value)
        {
            DataID avatarDID = StaticDataProvider.Get<AvatarTable>().GetDefaultAvatar().DID;
            foreach (Avatar avatar in this.Values)
            {
                if (avatar.Value == value)
                {
                    return avatar.DID;
                }
            }
            return avatarDID;
        }

        /// <summary>
        /// Returns the first avatar with Default set, or null when none has it.
        /// </summary>
        public Avatar GetDefaultAvatar()
        {
            foreach (Avatar avatar in this.Values)
            {
                if (avatar.Default) { return avatar; }
            }
            return null;
        }

        public override void Verify(ErrorCollector ec)
        {
            base.Verify(ec);
            Dictionary<int, string> avatarIDtoName = new Dictionary<int, string>();
            foreach (Avatar a in this.Values)
            {
                string otherAvatarUsingID = null;
                if (avatarIDtoName.TryGetValue(a.Value, out otherAvatarUsingID))
                {
                    ec.Add($"Duplicate Value detected: Both [{otherAvatarUsingID}] and [{a.DID.Name}] use saved value [{a.Value}]. These must be unique!");
                }
                else
                {
                    avatarIDtoName.Add(a.Value, a.DID.Name);
                }
            }

            // defaultsFound never goes above 1. The first default sets it and each later default
            // adds one error, so three defaults give two "Multiple defaults" errors.
            int defaultsFound = 0;
            foreach(var avatar in Objects)
            {
                if(avatar.Value.Default == true)
                {
                    if(defaultsFound == 0)
                    {
                        defaultsFound++;
                    }
                    else
                    {
                        ec.Add("Multiple defaults found, this is not allowed");
                    }
                }
            }

            if(defaultsFound == 0)
            {
                ec.Add("No default found, this is not allowed");
            }
        }
    }
}
