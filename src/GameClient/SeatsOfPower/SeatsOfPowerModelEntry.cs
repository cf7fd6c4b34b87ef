/*
 * Holds the client-side view of one seat of power: its static seat and kingdom data, its current
 * owner, its shield (bubble) and cooldown timers, and the owners of its bestowable titles. The
 * constructor loads static data and fills defaults. UpdateFromCache then applies each server
 * snapshot in three independent steps (owner, bubble, titles) and raises OnUpdated. Owner-relation
 * flags such as OwnedByMe and OwnedByMyLiege are recomputed inside the OwnerIID and AllegianceID
 * setters, so the order of assignments in UpdateOwner matters. Periodic UpdateTimeRemaining calls
 * count the timers down, setting Dirty asks SeatsOfPowerModel to refresh this seat, and bubble
 * transitions go to handlers added through the Register methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameClient.Allegiance;
using GameShared.Player;
using GameShared;
using Turbine;
using Turbine.ComponentModel;

namespace GameClient.SeatsOfPower
{
    public class SeatsOfPowerModelEntry : NotificationObject
    {
        #region Events

        /// <summary>
        /// Raised at the end of every UpdateFromCache call, even when one of its steps threw and
        /// was logged.
        /// </summary>
        public event Action<SeatsOfPowerModelEntry> OnUpdated;

        #endregion

        #region Fields

        private DataID seatID;
        private SeatOfPowerMetadata soPStaticData;
        private KingdomMetaData kingdomStaticData;

        /// <summary>
        /// Passed to UpdateIfVisible the next time Dirty goes from false to true, and reset to
        /// false there; setting it does nothing until that transition happens.
        /// </summary>
        public bool ForceUpdate;

        private PlayerMetadata ownerMetadata;
        private string ownerName;
        private string ownerTag;
        private int level;
        private string friendlyTitle;
        private BannerDesc ownerBanner;
        private BannerDesc allegianceBanner;
        private bool activeShield;
        private bool activeCooldown;

        private Guid ownerIID = Guid.Empty;
        private Guid allegianceID = Guid.Empty;
        private DateTime bubbleExpirationTime = DateTime.MinValue;
        private DateTime bubbleCooldownExpirationTime = DateTime.MinValue;
        private Guid bubbleAllegianceID = Guid.Empty;

        /// <summary>
        /// Both counters stay at -1 until their UpdateTimeRemaining method first runs with the
        /// matching flag set; from then on they are clamped to zero or above.
        /// </summary>
        private int secondsRemainingOnBubble = -1;
        private int secondsRemainingOnCooldown = -1;

        /// <summary>
        /// Keyed by title DataID. GetOrCreateTitleEntry creates entries on demand, and no code here
        /// removes them when a snapshot shows a title unowned.
        /// </summary>
        private Dictionary<DataID, SeatsOfPowerTitleModelEntry> titleOwners = new Dictionary<DataID, SeatsOfPowerTitleModelEntry>();

        /// <summary>
        /// These relation flags describe the current owner relative to the local player; the
        /// OwnerIID and AllegianceID setters and UpdateOwner recompute them.
        /// </summary>
        private bool ownedByMyAllegiance;
        private bool ownedByMe;
        private bool ownedByMyLiege;
        private bool allegianceLeader;
        private bool ownedByVassal;

        /// <summary>
        /// Starts true, so the first refresh request can only come after something sets it to
        /// false.
        /// </summary>
        private bool dirty = true;

        #endregion

        #region Properties

        public DataID SeatID
        {
            get { return seatID; }
        }

        public SeatOfPowerMetadata SoPStaticData
        {
            get { return soPStaticData; }
            set { SetProperty(ref soPStaticData, value); }
        }

        public KingdomMetaData KingdomStaticData
        {
            get { return kingdomStaticData; }
            set { SetProperty(ref kingdomStaticData, value); }
        }

        public bool Dirty
        {
            get { return dirty; }
            set
            {
                // Only a change is acted on: repeated sets to true are ignored, so UpdateIfVisible
                // is requested once per false-to-true transition.
                if (dirty == value)
                    return;

                dirty = value;

                if (dirty == true)
                {
                    // Setting false only stores the flag; setting true asks the model to refresh
                    // this seat and uses up the one-shot ForceUpdate.
                    SeatsOfPowerModel.Current.UpdateIfVisible(SeatID, ForceUpdate);
                    ForceUpdate = false;
                }
            }
        }

        public Guid OwnerIID
        {
            get { return ownerIID; }
            set
            {
                // The recomputation below runs even when the value is unchanged.
                // PlayerModel_MyPlayerUpdated relies on this to re-evaluate ownership after the
                // local player changes.
                SetProperty(ref ownerIID, value);

                // Without a local player the seat cannot be ours, so OwnedByMe falls back to
                // false.
                if (PlayerModel.Current != null &&  PlayerModel.Current.MyPlayer != null)
                {
                    OwnedByMe = OwnerIID == PlayerModel.Current.MyPlayer.PlayerId;
                }
                else
                    OwnedByMe = false;

                // OwnedByMyLiege is refreshed only when the local allegiance is known; otherwise
                // it keeps its previous value.
                if (AllegianceModel.Current != null && AllegianceModel.Current.MyAllegiance != null)
                {
                    OwnedByMyLiege = OwnerIID == GameClient.Allegiance.AllegianceModel.Current.MyAllegiance.LiegeID;
                }
                // Both commands branch on whether OwnerIID is empty, so SafeUpdate is called on
                // them whenever it is assigned.
                SelectOwnerCommand.SafeUpdate();
                SelectAllegianceCommand.SafeUpdate();
            }
        }

        public PlayerMetadata OwnerMetadata
        {
            get { return ownerMetadata; }
            set { SetProperty(ref ownerMetadata, value); }
        }

        public string OwnerName
        {
            get { return ownerName; }
            set { SetProperty(ref ownerName, value); }
        }

        public string OwnerTag
        {
            get { return ownerTag; }
            set { SetProperty(ref ownerTag, value); }
        }

        public int Level
        {
            get { return level; }
            set { SetProperty(ref level, value); }
        }

        public string FriendlyTitle
        {
            get { return friendlyTitle; }
            set { SetProperty(ref friendlyTitle, value); }
        }

        public BannerDesc OwnerBanner
        {
            get { return ownerBanner; }
            set { SetProperty(ref ownerBanner, value); }
        }

        public Guid AllegianceID
        {
            get { return allegianceID; }
            set
            {
                SetProperty(ref allegianceID, value);
                // Short-circuit: an empty id gives false without reading AllegianceModel, so
                // SetToDefaults, which assigns Guid.Empty, never touches it here. A non-empty id
                // counts as ours only when it equals our allegiance leader's player id.
                OwnedByMyAllegiance = AllegianceID != Guid.Empty && AllegianceID == AllegianceModel.Current.MyAllegiance.AllegianceLeader.PlayerID;
            }
        }

        public BannerDesc AllegianceBanner
        {
            get { return allegianceBanner; }
            set { SetProperty(ref allegianceBanner, value); }
        }

        /// <summary>
        /// Set only by UpdateBubble and UpdateTimeRemainingOnBubble, from the expiry time compared
        /// with the current UTC time at the last of those calls.
        /// </summary>
        public bool ShieldShouldBeActive
        {
            get { return activeShield; }
            private set { SetProperty(ref activeShield, value); }
        }

        public bool ActiveCooldown
        {
            get { return activeCooldown; }
            private set { SetProperty(ref activeCooldown, value); }
        }

        public Guid BubbleAllegianceID
        {
            get { return bubbleAllegianceID; }
            set { SetProperty(ref bubbleAllegianceID, value); }
        }

        public DateTime BubbleExpirationTime
        {
            get { return bubbleExpirationTime; }
            set { SetProperty(ref bubbleExpirationTime, value); }
        }

        public DateTime BubbleCooldownExpirationTime
        {
            get { return bubbleCooldownExpirationTime; }
            set { SetProperty(ref bubbleCooldownExpirationTime, value); }
        }

        public int SecondsRemainingOnBubble
        {
            get { return secondsRemainingOnBubble; }
            set { SetProperty(ref secondsRemainingOnBubble, value); }
        }

        public int SecondsRemainingOnCooldown
        {
            get { return secondsRemainingOnCooldown; }
            set { SetProperty(ref secondsRemainingOnCooldown, value); }
        }

        /// <summary>
        /// The setter replaces the whole dictionary without change notification;
        /// GetOrCreateTitleEntry and UpdateTitles then work on the new instance.
        /// </summary>
        public Dictionary<DataID, SeatsOfPowerTitleModelEntry> TitleOwners
        {
            get { return titleOwners; }
            set { titleOwners = value; }
        }

        public bool OwnedByMyAllegiance
        {
            get { return ownedByMyAllegiance; }
            set { SetProperty(ref ownedByMyAllegiance, value); }
        }

        public bool OwnedByMe
        {
            get { return ownedByMe; }
            set { SetProperty(ref ownedByMe, value); }
        }

        public bool OwnedByMyLiege
        {
            get { return ownedByMyLiege; }
            set { SetProperty(ref ownedByMyLiege, value); }
        }

        public bool AllegianceLeader
        {
            get { return allegianceLeader; }
            set { SetProperty(ref allegianceLeader, value); }
        }

        public bool OwnedByVassal
        {
            get { return ownedByVassal; }
            set { SetProperty(ref ownedByVassal, value); }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// The seat's static record must exist, because its Kingdom is read at once and
        /// SetToDefaults reads its Banner, OwnerName and DefaultLevel; this is why SetToDefaults
        /// runs after both lookups.
        /// </summary>
        public SeatsOfPowerModelEntry(DataID id)
        {
            seatID = id;

            SoPStaticData = StaticDataProvider.Get<SeatOfPowerTable>().Get(SeatID);
            KingdomStaticData = StaticDataProvider.Get<KingdomMetaDataTable>().Get(SoPStaticData.Kingdom);

            SetToDefaults();

            // From here on, OwnerIID is re-applied whenever the local player changes.
            var playerModel = ServiceProvider.Current.GetService<PlayerModel>();
            playerModel.MyPlayerUpdated += PlayerModel_MyPlayerUpdated;
        }

        #endregion

        #region Event Handlers

        private void PlayerModel_MyPlayerUpdated(PlayerInfo info)
        {
            // This is another way to say "UpdateOwnedByMe", but this triggers the right notify calls.
            OwnerIID = ownerIID;
        }

        #endregion

        #region Public Functions

        /// <summary>
        /// Returns the existing entry for the title, or creates one tied to this seat and stores
        /// it, so repeated calls with the same DataID return the same instance.
        /// </summary>
        public SeatsOfPowerTitleModelEntry GetOrCreateTitleEntry(DataID did)
        {
            SeatsOfPowerTitleModelEntry titleEntry;
            if(TitleOwners.TryGetValue(did, out titleEntry) == false)
            {
                titleEntry = new SeatsOfPowerTitleModelEntry(did, seatID);
                TitleOwners.Add(did, titleEntry);
            }
            return titleEntry;
        }

        /// <summary>
        /// Countdown tick that does nothing unless a shield is active. Example: an expiry 90.7 s
        /// ahead gives 90 because the cast truncates; an expiry already passed gives a negative
        /// span, clamped to 0.
        /// </summary>
        public void UpdateTimeRemainingOnBubble()
        {
            if (ShieldShouldBeActive == false)
                return;

            SecondsRemainingOnBubble = Math.Max(0, (int)bubbleExpirationTime.Subtract(DateTimeService.Current.UtcNow).TotalSeconds);
            
            // At zero the shield ends locally before the next snapshot arrives.
            // ShieldShouldBeActive is cleared first, so a later UpdateBubble that also finds no
            // shield sees hadShield false and does not raise bubbleExpired again.
            if (SecondsRemainingOnBubble == 0)
            {
                ShieldShouldBeActive = false;
                Dirty = true;
                bubbleExpired?.Invoke(SeatID);
            }
        }

        /// <summary>
        /// Works like the bubble tick but for the cooldown; at zero it clears ActiveCooldown and
        /// marks the seat dirty, with no event raised.
        /// </summary>
        public void UpdateTimeRemainingOnCooldown()
        {
            if (ActiveCooldown == false)
                return;

            SecondsRemainingOnCooldown = Math.Max(0, (int)BubbleCooldownExpirationTime.Subtract(DateTimeService.Current.UtcNow).TotalSeconds);

            if (SecondsRemainingOnCooldown == 0)
            {
                ActiveCooldown = false;
                Dirty = true;
            }
        }

        #endregion

        #region private Functions

        /// <summary>
        /// Each step has its own try block, so a failure in one (for example GetTitles throwing for
        /// a seat missing from static data) is logged and the other steps still run.
        /// </summary>
        public void UpdateFromCache(SeatOfPowerServiceClient.SeatOfPowerObject seatObject)
        {
            var logger = Turbine.Logging.LogManager.GetLogger<SeatsOfPowerModelEntry>();
            try
            {
                UpdateOwner(seatObject);
            }
            catch (Exception e)
            {
                logger.Error("Failed to update seats of power \n{0}", e);
            }
            try
            {
                UpdateBubble(seatObject);
            }
            catch (Exception e)
            {
                logger.Error("Failed to update seats of power \n{0}", e);
            }
            try
            {
                UpdateTitles(seatObject);
            }
            catch (Exception e)
            {
                logger.Error("Failed to update seats of power \n{0}",e);
            }
            
            if(OnUpdated != null)
                OnUpdated(this);
        }

        /// <summary>
        /// Applies ownership from a snapshot. A missing owner, missing metadata, or an owner absent
        /// from the metadata each fall back to SetToDefaults, which also sets OwnerIID back to
        /// empty.
        /// </summary>
        private void UpdateOwner(SeatOfPowerServiceClient.SeatOfPowerObject seatObject)
        {
            if (seatObject.Owner == null)
            {
                SetToDefaults();
                return;
            }

            // OwnerIID is assigned before the flag logic below because its setter computes
            // OwnedByMe and OwnedByMyLiege, which that logic reads.
            OwnerIID = seatObject.Owner.PlayerID;
            AllegianceID = seatObject.Owner.AllegianceID;

            AllegianceLeader = false;
            OwnedByVassal = false;

            // If the local player owns the seat, the leader and vassal flags stay false from the
            // reset above. Otherwise: owner X with AllegianceID X is a leader, so OwnedByMyLiege
            // is forced false and OwnedByVassal stays false; owner X with AllegianceID Y who is
            // not our liege gives OwnedByVassal true; our liege with a different AllegianceID
            // gives OwnedByVassal false.
            if (OwnedByMe == false)
            {
                if (AllegianceID == OwnerIID)
                {
                    // Set only for a leader owner; cleared above for every other owner.
                    AllegianceLeader = true;
                }

                if (AllegianceLeader)
                {
                    OwnedByMyLiege = false;
                }
                
                if (OwnedByMyLiege == false && AllegianceLeader == false)
                {
                    OwnedByVassal = true;
                }
                else
                {
                    OwnedByVassal = false;
                }
            }


            if (seatObject.metadata == null)
            {
                SetToDefaults();
                return;
            }

            PlayerMetadata ownerMetadata = null;
            
            // The owner's id must have an entry in the snapshot's metadata; otherwise the seat
            // shows its default owner.
            if (seatObject.metadata.Owners.TryGetValue(OwnerIID, out ownerMetadata) == false)
            {
                SetToDefaults();
                return;
            }

            OwnerMetadata = ownerMetadata;

            OwnerName = OwnerMetadata.Player.Name;
            OwnerBanner = new BannerDesc(OwnerMetadata.Player.banner);
            AllegianceBanner = new BannerDesc(OwnerMetadata.Allegiance.Banner);
            OwnerTag = OwnerMetadata.Allegiance.Tag;

            // Without home data the previous Level is kept, which may be the seat default or an
            // earlier owner's level.
            if(OwnerMetadata.Home != null)
                Level = OwnerMetadata.Home.Level;

            UpdateFriendlyTitle();
        }

        /// <summary>
        /// Restores the unowned look from static data. Assigning OwnerIID and AllegianceID through
        /// their setters also reruns the ownership checks, clearing OwnedByMe and
        /// OwnedByMyAllegiance.
        /// </summary>
        private void SetToDefaults()
        {
            OwnerBanner = StaticDataProvider.Get<BannerHouseTable>().Get(SoPStaticData.Banner).BannerDesc;
            // An unowned seat has no allegiance of its own, so the allegiance banner reuses the
            // seat's default banner.
            AllegianceBanner = OwnerBanner;

            OwnerIID = Guid.Empty;
            AllegianceID = Guid.Empty;
            OwnerMetadata = null;
            AllegianceLeader = false;
            OwnedByVassal = false;

            OwnerName = LocalizationService.Current.Get(SoPStaticData.OwnerName);
            OwnerTag = string.Empty;

            Level = SoPStaticData.DefaultLevel;

            UpdateFriendlyTitle();
        }

        /// <summary>
        /// Rebuilds the bubble state from scratch on each snapshot: both flags are cleared, then
        /// set only if the snapshot has a bubble whose times are still in the future. A null bubble
        /// resets the stored times to MinValue and the allegiance to Guid.Empty.
        /// </summary>
        private void UpdateBubble(SeatOfPowerServiceClient.SeatOfPowerObject seatObject)
        {
            SeatOfPowerServiceClient.SeatOfPowerObject.BubbleInfo bubble = seatObject.Bubble;

            DateTime bubbleExpiration = DateTime.MinValue;
            DateTime bubbleCooldownExpiration = DateTime.MinValue;
            Guid bubbleAllegiance = Guid.Empty;
            // Captured before the reset so the transition check below can compare the old shield
            // state with the new one.
            bool hadShield = ShieldShouldBeActive;

            ShieldShouldBeActive = false;
            ActiveCooldown = false;

            if (bubble != null)
            {
                bubbleExpiration = bubble.ExpirationTime;
                bubbleAllegiance = bubble.AllegianceID;
                bubbleCooldownExpiration = bubble.CooldownExpiration;

                var now = DateTimeService.Current.UtcNow;
                ShieldShouldBeActive = bubbleExpiration > now;
                ActiveCooldown = bubbleCooldownExpiration > now;
            }

            BubbleExpirationTime = bubbleExpiration;
            BubbleAllegianceID = bubbleAllegiance;
            BubbleCooldownExpirationTime = bubbleCooldownExpiration;

            // Events fire only on a change. Example: hadShield false with an expiry five minutes
            // ahead raises bubbleSpawned; a repeat snapshot with the same bubble raises nothing; a
            // later snapshot without a bubble raises bubbleExpired.
            if (!hadShield && ShieldShouldBeActive)
            {
                bubbleSpawned?.Invoke(SeatID);
            }
            else if (hadShield && !ShieldShouldBeActive)
            {
                bubbleExpired?.Invoke(SeatID);
            }
        }

        /// <summary>
        /// Multicast delegates filled by the Register and Deregister methods; the null-conditional
        /// invokes skip them when no handler is attached.
        /// </summary>
        private OnBubbleChangedEvent bubbleSpawned;
        private OnBubbleChangedEvent bubbleExpired;

        /// <summary>
        /// The handler is called with the seat's id when a shield (bubble) goes up on the seat.
        /// </summary>
        public void RegisterForBubbleSpawnedEvent(OnBubbleChangedEvent handler)
        {
            bubbleSpawned += handler;
        }

        public void DeregisterForBubbleSpawnedEvent(OnBubbleChangedEvent handler)
        {
            bubbleSpawned -= handler;
        }

        /// <summary>
        /// The handler is called with the seat's id when the seat's shield runs out or is taken down.
        /// </summary>
        public void RegisterForBubbleExpiredEvent(OnBubbleChangedEvent handler)
        {
            bubbleExpired += handler;
        }

        public void DeregisterForBubbleExpiredEvent(OnBubbleChangedEvent handler)
        {
            bubbleExpired -= handler;
        }

        /// <summary>
        /// Walks the seat's bestowable titles from static data rather than from the snapshot, so
        /// every title gets an entry. Titles not held in the snapshot are updated with Guid.Empty
        /// and null metadata.
        /// </summary>
        private void UpdateTitles(SeatOfPowerServiceClient.SeatOfPowerObject seatObject)
        {
            IEnumerable<DataID> titles = GetTitles(seatObject.ID);
            foreach (var title in titles)
            {
                SeatsOfPowerTitleModelEntry titleEntry = GetOrCreateTitleEntry(title);

                Guid playerID = Guid.Empty;
                PlayerMetadata titleMetadata = null;
                // Check if this title is owned
                if (seatObject.Titles != null)
                {
                    // Linear search; the first snapshot title whose definition equals this one
                    // wins.
                    for (int index = 0; index < seatObject.Titles.Count; index++)
                    {
                        if (seatObject.Titles[index].titleDef.Equals(title))
                        {
                            playerID = seatObject.Titles[index].PlayerID;
                            break;
                        }
                    }
                }

                if (playerID != Guid.Empty)
                {
                    // A title holder missing from the metadata is logged and still passed on, with
                    // its player id but null metadata.
                    if (seatObject.metadata.Owners.TryGetValue(playerID, out titleMetadata) == false)
                    {
                        Turbine.Logging.LogManager.GetLogger<SeatsOfPowerModelEntry>().Error("Seat of power collection response missing metadata for title owner on sop [{0}]", seatObject.ID.Name);
                        titleMetadata = null;
                    }
                }

                titleEntry.UpdateFromCache(playerID, titleMetadata);
            }
        }

        /// <summary>
        /// Picks the female name of the owner title only when owner metadata is present and its
        /// avatar uses female titles; an unowned seat always gets the male form.
        /// </summary>
        private void UpdateFriendlyTitle()
        {
            if (SoPStaticData == null)
                return;

            var titleMetadataTable = StaticDataProvider.Get<TitleMetadataTable>();
            var titlemetadata = titleMetadataTable.Get(SoPStaticData.OwnerTitle.ID);

            if (OwnerMetadata != null && OwnerMetadata.Player.AvatarDescription.UsesFemaleTitles)
            {
                FriendlyTitle = titlemetadata.FriendlyFemaleName;
            }
            else
            {
                FriendlyTitle = titlemetadata.FriendlyMaleName;
            }
        }

        /// <summary>
        /// Throws when the table or the seat's record is missing. UpdateFromCache catches and logs
        /// the exception, so the titles stay as they were for that snapshot.
        /// </summary>
        private IEnumerable<DataID> GetTitles(DataID seatID)
        {
            var table = StaticDataProvider.Get<SeatOfPowerTable>();
            if (table == null)
            {
                throw new NullReferenceException("Error: no seats of power table found!");
            }

            SeatOfPowerMetadata metaData;
            if (!table.TryGet(seatID, out metaData))
            {
                throw new NullReferenceException("Error: no seat of power metadata found for: " + seatID);
            }

            return metaData.BestowableTitles;
        }
        #endregion

        #region Commands

        private ICommand selectOwnerCommand;
        /// <summary>
        /// Created lazily on first read and cached, so bindings and the SafeUpdate calls in the
        /// OwnerIID setter all see the same instance.
        /// </summary>
        public ICommand SelectOwnerCommand
        {
            get
            {
                if (selectOwnerCommand == null)
                    selectOwnerCommand = new RelayCommand(arg => SelectOwner());

                return selectOwnerCommand;
            }
        }

        /// <summary>
        /// An unowned seat has no player to show, so the seat info panel opens instead of a
        /// profile.
        /// </summary>
        private void SelectOwner()
        {
            if (OwnerIID == Guid.Empty)
            {
                OpenSoPDetailPanel();
                return;
            }

            PlayerModel.Current.SelectPlayerDeferred(OwnerIID);

            PanelOptions profileOption = new PanelOptions();
            profileOption.panelType = PanelType.PlayerProfile;
            ServiceProvider.Current.GetRequiredService<PanelViewService>().PanelViewStack.PushPanelDeferred(profileOption);
        }

        private ICommand selectAllegianceCommand;
        public ICommand SelectAllegianceCommand
        {
            get
            {
                if (selectAllegianceCommand == null)
                    selectAllegianceCommand = new RelayCommand(arg => SelectAllegiance());

                return selectAllegianceCommand;
            }
        }

        private void SelectAllegiance()
        {
            if (OwnerIID == Guid.Empty)
            {
                OpenSoPDetailPanel();
                return;
            }

            // Passes the owner's allegiance id as the allegiance to select.
            Guid allegianceSelect = AllegianceID;

            AllegianceModel.Current.SelectAllegianceDeferred(allegianceSelect, false);

            PanelOptions profileOption = new PanelOptions();
            profileOption.panelType = PanelType.AllegianceProfilePanel;
            ServiceProvider.Current.GetRequiredService<PanelViewService>().PanelViewStack.PushPanelDeferred(profileOption);
        }

        private ICommand openSoPDetailPanelCommand;
        public ICommand OpenSoPDetailPanelCommand
        {
            get
            {
                if (openSoPDetailPanelCommand == null)
                    openSoPDetailPanelCommand = new RelayCommand(arg => OpenSoPDetailPanel());

                return openSoPDetailPanelCommand;
            }
        }

        /// <summary>
        /// The seat's static record is the panel's init argument. This is the fallback for both
        /// select commands here and for the select commands in SeatsOfPowerOwnerChangedEntry.
        /// </summary>
        private void OpenSoPDetailPanel()
        {
            PanelOptions sopInfoPanelOption = new PanelOptions();
            sopInfoPanelOption.panelType = PanelType.SeatOfPowerInfo;
            sopInfoPanelOption.ModelInitArg = SoPStaticData;
            ServiceProvider.Current.GetRequiredService<PanelViewService>().PanelViewStack.PushPanelDeferred(sopInfoPanelOption);
        }
        #endregion
    }
    
}
