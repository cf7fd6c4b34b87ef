/*
 * Holds one player's profile as a bindable object built on the service response type. Copy fills
 * the inherited fields, takes the lord level from the levels map, places equipped items in a list
 * indexed by slot number minus one, and resolves the banner and avatar. Equipped items can also be
 * rebuilt from the inventory cache's paper-doll items, either lazily on first read or through
 * UpdatePaperDollFromCache, which reuses the same list and forces listeners to refresh.
 */
using System;
using System.Collections.Generic;
using GameShared;
using Turbine;
using Turbine.Collections;
using Turbine.ComponentModel;
using Turbine.Bindings;
using Turbine.Logging;
using UnityEngine;
using Avatar = GameShared.Avatar;
using GamePlayerInfoServiceClient;
using System.Linq;

namespace GameClient
{
    public class PlayerInfo : GamePlayerInfoResponse
    {
        private Guid playerId;
        private BannerDesc bannerDescription;
        private int _level;
        private long _xp;
        private long _xp_to_level;
        private Avatar avatarDescription;

        private int _contribution = 999999999;

        public int level
        {
            get { return _level; }
            set { SetProperty(ref _level, value, "level"); }
        }

        public int contribution
        {
            get { return _contribution; }
            set { SetProperty(ref _contribution, value, "contribution"); }
        }

        public long xp
        {
            get { return _xp; }
            set { SetProperty(ref _xp, value, "xp"); }
        }

        public long xp_to_level
        {
            get { return _xp_to_level; }
            set { SetProperty(ref _xp_to_level, value, "xp_to_level"); }
        }

        public Guid PlayerId { get { return playerId; } set { SetProperty(ref playerId, value, "PlayerId"); } }

        public BannerDesc BannerDescription { get { return bannerDescription; } set { SetProperty(ref bannerDescription, value, "BannerDescription"); } }

        /// <summary>
        /// Only when SetProperty returns true and this object describes the local player does the
        /// avatar drive the global female-title setting; other players' avatars leave it untouched.
        /// </summary>
        public Avatar AvatarDescription { get { return avatarDescription;  } set { if(SetProperty(ref avatarDescription, value, "AvatarDescription") && PlayerModel.Current.MyPlayer.PlayerId == PlayerId) UpdateLocalizationGender(); } }

        private static readonly DataID GenderedLocalizationRipcordID = DataID.GetOrCreate("ripcord_GenderedLocalization");

        public override NotifyList<InventoryItem> EquippedItems
        {
            get 
            {
                // The first read with no list builds it from the inventory cache's paper-doll
                // items.
                if (equippedItems == null)
                {
                    var cache = ServiceProvider.Current.GetRequiredService<InventoryCache>();
                    SetPaperDollEntriesFromCache(cache.GetItems((long)ReservedDataID.PaperDoll));
                }
                // While invalidator is true the getter returns null, which lets
                // UpdatePaperDollFromCache show bound readers a different value before the real
                // list.
                if(invalidator)
                    return null;
                else
                    return equippedItems; 
            }
            set { SetProperty(ref equippedItems, value, "EquippedItems"); }
        }

        
        public bool invalidator = false;
        
        /// <summary>
        ///  Copies the fields from the web service response GamePlayerinfoResponse which is a parent class of PlayerInfo.
        ///  Also builds the equipped items, banner and avatar descriptions from the response.
        /// </summary>
        /// <param name="response"></param>
        public void Copy(GamePlayerInfoResponse response)
        {
            base.name = response.name;
            base.pending_name = response.pending_name;
            base.rename_tokens = response.rename_tokens;

            XPInfo info = null;
            // If there is no levels map or no lord-XP entry, level, xp and xp_to_level keep their
            // previous values.
            if (response.levels != null && response.levels.TryGetValue((long)ReservedDataID.CurrencyLordEXP, out info))
            {
                level = info.level;
                xp = info.xp;
                xp_to_level = info.xp_to_level;
            }
            base.levels = response.levels;
            base.banner = response.banner;
            base.avatar = response.avatar;
            base.portrait = response.portrait;
            base.lang = response.lang;
            base.power = response.power;

            var staticData = StaticDataProvider.Get<EquipmentSlotTable>();
            var numSlots = staticData.GetIDs().Count();
            // The list holds one entry per equipment slot in the static table, and slots without
            // an item stay null.
            var equipped = new NotifyList<InventoryItem>(new InventoryItem[numSlots]);
            for (int i = 0; i < response.EquippedItems.Count; i++)
            {
                var item = response.EquippedItems[i];
                var slot = item.slot;
                // Slot numbers are 1-based: an item in slot 3 lands at index 2, which
                // PaperDollModel reads back as slot i + 1.
                equipped[slot - 1] = item;
            }
            this.EquippedItems = equipped;

            this.BannerDescription = new GameShared.BannerDesc(response.banner);

            var avatarTable = StaticDataProvider.Get<AvatarTable>();
            if (!string.IsNullOrEmpty(response.avatar))
            {
                // The avatar arrives as a numeric string; long.Parse throws FormatException if it
                // is not one.
                var avatarID = long.Parse(response.avatar);
                AvatarDescription  = avatarTable.Get(DataID.GetOrCreate(avatarID));
                // A deprecated avatar is replaced by the table default, the same fallback used
                // when no avatar is given.
                if (AvatarDescription.Deprecated)
                {
                    AvatarDescription = avatarTable.GetDefaultAvatar();
                }
            }
            else
            {
                AvatarDescription = avatarTable.GetDefaultAvatar();
            }
        }


        public PlayerInfo()
        {

        }

        public void Init(GamePlayerInfoResponse response)
        {
           Copy(response);
        }

        /// <summary>
        /// Refreshes the equipped items from the inventory cache.
        /// </summary>
        public void UpdatePaperDollFromCache()
        {
            var cache = ServiceProvider.Current.GetRequiredService<InventoryCache>();
            SetPaperDollEntriesFromCache(cache.GetItems((long)ReservedDataID.PaperDoll));

            // Force a change notification, even if the current instance of equippedItems is the same object that we just mutated
            invalidator = true;
            // The getter returns null during the first notification; the second, after invalidator
            // is reset, delivers the mutated list, so bindings see two different values and
            // refresh even though the list reference never changed.
            RaisePropertyChanged("EquippedItems");
            invalidator = false;
            RaisePropertyChanged("EquippedItems");
        }

        private void SetPaperDollEntriesFromCache(IList<InventoryItem> paperdollItems)
        {
            var staticData = StaticDataProvider.Get<EquipmentSlotTable>();
            var numSlots = staticData.GetIDs().Count();
            // An existing list is cleared in place rather than replaced, so its identity is kept
            // and items no longer in the cache don't linger in their old slots.
            if (this.equippedItems == null)
            {
                this.equippedItems = new NotifyList<InventoryItem>(new InventoryItem[numSlots]);
            }
            else
            {
                for (int i = 0; i < numSlots; i++)
                {
                    this.equippedItems[i] = null;
                }
            }

            for (int i = 0; i < paperdollItems.Count; i++)
            {
                var item = paperdollItems[i];
                var slot = item.slot;
                this.equippedItems[slot - 1] = item;
            }
        }

        public void UpdateLocalizationGender()
        {
            // The gender setting is only touched when the gendered-localization ripcord is enabled
            // for the current environment.
            if (RipcordModel.Current.IsRipcordEnabledForCurrentEnvironment(GenderedLocalizationRipcordID))
            {
                 // Changes how female character title is displayed
                LocalizationService.Current.UseFemaleLocalization = avatarDescription.UsesFemaleTitles;
            }
        }
    }
}
