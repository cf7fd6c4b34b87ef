/*
 * Holds a player's JSON-mapped data in four nested parts: allegiance, home, player and seat of
 * power. Replace refreshes an existing instance from a newer one without swapping the part
 * objects. Each part copies only the fields that differ and raises a property-changed notification
 * for each of them, so listeners bound to the old part objects stay attached. Home and Seat are
 * refreshed only when both sides have them. Allegiance and Player are read without null checks.
 */
using System;
using Newtonsoft.Json;
using Turbine.ComponentModel;

namespace GameShared.Player
{
    /// <summary>
    /// OptIn means that only members marked with JsonProperty are read from or written to JSON.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class PlayerMetadata : IEquatable<PlayerMetadata>
    {
        /// <summary>
        /// Leaves all four parts null; deserialization fills them through their private setters.
        /// </summary>
        public PlayerMetadata()
        {
            ;
        }
        public PlayerMetadata(AllegianceInfo allegiance, HomeInfo home, PlayerInfo player, SeatOfPowerInfo sop)
        {
            Allegiance = allegiance;
            Home = home;
            Player = player;
            Seat = sop;
        }
        /// <summary>
        /// Allegiance and Player must be non-null on both this instance and newData, since each is
        /// dereferenced directly. If newData has no Home or Seat, the current Home or Seat keeps
        /// its old values. It is not cleared.
        /// </summary>
        public void Replace(PlayerMetadata newData)
        {
            Allegiance.ReplaceAllegiance(newData);
            if (newData.Home != null && Home != null)
            {
                this.Home.ReplaceHome(newData);
            }
            Player.ReplacePlayerInfo(newData);
            if (newData.Seat != null && Seat != null)
            {
                this.Seat.ReplaceSeatOfPowerInfo(newData);
            }
        }
        [JsonProperty("allegiance")]
        public AllegianceInfo Allegiance { get; private set; }

        [JsonProperty("home")]
        public HomeInfo Home { get; private set; }

        [JsonProperty("player")]
        public PlayerInfo Player { get; private set; }

        [JsonProperty("sop")]
        public SeatOfPowerInfo Seat { get; private set; }
        /// <summary>
        /// A null other gives false. Otherwise each of the four parts is compared with the ==
        /// operator.
        /// </summary>
        public bool Equals(PlayerMetadata other)
        {
            if (other == null)
            {
                return false;
            }
            else
            {
                return other.Allegiance == this.Allegiance &&
                       other.Home == this.Home &&
                       other.Player == this.Player &&
                       other.Seat == this.Seat;
            }
        }

        [JsonObject(MemberSerialization.OptIn)]
        public class PlayerInfo : NotificationObject, IEquatable<PlayerInfo>
        {
            [JsonProperty("name")]
            public string Name { get; private set; }
            [JsonProperty("skin")]
            public string Skin { get; private set; }
            /// <summary>
            /// Private, but it is still mapped to JSON because JsonProperty opts it in. It holds
            /// the avatar id as decimal text, which AvatarDescription parses.
            /// </summary>
            [JsonProperty("avatar")]
            private string Avatar { get; set; }

            [JsonProperty("banner")]
            public string banner { get; private set; }

            [JsonProperty("level")]
            public int level { get; private set; }

            [JsonProperty("peaceshield")]
            public bool PeaceShield { get; set; }

            /// <summary>
            /// Parses Avatar with long.Parse and looks that id up in the avatar table. It falls
            /// back to the table's default avatar when Avatar is null or empty, when the id is not
            /// found, or when the avatar found is deprecated. Example: Avatar "12" returns avatar
            /// 12 if it exists and is not deprecated. Non-numeric text makes long.Parse throw
            /// FormatException.
            /// </summary>
            public Avatar AvatarDescription
            {
                get
                {
                    AvatarTable avatarTable = StaticDataProvider.Get<AvatarTable>();
                    if(!string.IsNullOrEmpty(Avatar))
                    {
                        Avatar avatar;
                        long avatarID = long.Parse(Avatar);
                        if(avatarTable.TryGet(DataID.GetOrCreate(avatarID), out avatar))
                        {
                            if(!avatar.Deprecated)
                            {
                                return avatar;
                            }
                        }
                    }
                    return avatarTable.GetDefaultAvatar();
                }
            }

            /// <summary>
            /// Each field is assigned and announced only when it differs. Example: if only level
            /// goes from 3 to 4, exactly one "level" notification is raised. The notification for
            /// Avatar uses the private property's name.
            /// </summary>
            public void ReplacePlayerInfo(PlayerMetadata newData)
            {
                if (Name != newData.Player.Name)
                {
                    Name = newData.Player.Name;
                    RaisePropertyChanged("Name");
                }
                if (Skin != newData.Player.Skin)
                {
                    Skin = newData.Player.Skin;
                    RaisePropertyChanged("Skin");
                }
                if (Avatar != newData.Player.Avatar)
                {
                    Avatar = newData.Player.Avatar;
                    RaisePropertyChanged("Avatar");
                }
                if (banner != newData.Player.banner)
                {
                    banner = newData.Player.banner;
                    RaisePropertyChanged("banner");
                }
                if (level != newData.Player.level)
                {
                    level = newData.Player.level;
                    RaisePropertyChanged("level");
                }
                if (PeaceShield != newData.Player.PeaceShield)
                {
                    PeaceShield = newData.Player.PeaceShield;
                    RaisePropertyChanged("PeaceShield");
                }
            }

            /// <summary>
            /// Avatar is left out of the comparison. other is dereferenced, so it must not be null.
            /// </summary>
            public bool Equals(PlayerInfo other)
            {
                return other.Name == this.Name &&
                       other.Skin == this.Skin &&
                       other.banner == this.banner &&
                       other.level == this.level &&
                       other.PeaceShield == this.PeaceShield;
            }
        }

        [JsonObject(MemberSerialization.OptIn)]
        public class AllegianceInfo : NotificationObject, IEquatable<AllegianceInfo>
        {
            [JsonProperty("banner")]
            public string Banner { get; private set; }

            [JsonProperty("tag")]
            public string Tag { get; private set; }

            [JsonProperty("leader_id")]
            public Guid? LeaderID { get; private set; }

            internal void ReplaceAllegiance(PlayerMetadata newData)
            {
                if (Banner != newData.Allegiance.Banner)
                {
                    Banner = newData.Allegiance.Banner;
                    RaisePropertyChanged("Banner");
                }
                if (Tag != newData.Allegiance.Tag)
                {
                    Tag = newData.Allegiance.Tag;
                    RaisePropertyChanged("Tag");
                }
                // Uses lifted comparison on Guid?, so null against a value counts as a change,
                // while two nulls do not.
                if (LeaderID != newData.Allegiance.LeaderID)
                {
                    LeaderID = newData.Allegiance.LeaderID;
                    RaisePropertyChanged("LeaderID");
                }
            }
            public bool Equals(AllegianceInfo other)
            {
                return other.Banner == this.Banner &&
                       other.Tag == this.Tag &&
                       other.LeaderID == this.LeaderID;
            }
        }

        [JsonObject(MemberSerialization.OptIn)]
        public class HomeInfo : NotificationObject, IEquatable<HomeInfo>
        {
            [JsonProperty("level")]
            public int Level { get; private set; }
            internal void ReplaceHome(PlayerMetadata newData)
            {
                if (Level != newData.Home.Level)
                {
                    Level = newData.Home.Level;
                    RaisePropertyChanged("Level");
                }
            }
            public bool Equals(HomeInfo other)
            {
                return other.Level == this.Level;
            }
        }

        [JsonObject(MemberSerialization.OptIn)]
        public class SeatOfPowerInfo : NotificationObject, IEquatable<SeatOfPowerInfo>
        {
            [JsonProperty("title_def")]
            public string TitleDef { get; private set; }
            internal void ReplaceSeatOfPowerInfo(PlayerMetadata newData)
            {
                if (TitleDef != newData.Seat.TitleDef)
                {
                    TitleDef = newData.Seat.TitleDef;
                    RaisePropertyChanged("TitleDef");
                }
            }
            /// <summary>
            /// A null or empty TitleDef gives DataID.Invalid. Otherwise TitleDef is converted with
            /// Convert.ToInt64 and resolved through DataIDService.Current. Non-numeric text throws
            /// FormatException.
            /// </summary>
            public DataID TitleDID
            {
                get
                {
                    if (string.IsNullOrEmpty(TitleDef))
                    {
                        return DataID.Invalid;
                    }
                    else
                    {
                        return DataIDService.Current.GetDataIDByID(Convert.ToInt64(TitleDef));
                    }
                }
            }
            public bool Equals(SeatOfPowerInfo other)
            {
                return other.TitleDef == this.TitleDef;
            }
        }
    }
}
