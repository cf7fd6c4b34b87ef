/*
 * Message-center entries for seat-of-power events: owner changes, PvE and PvP sieges, and title
 * changes. The siege classes reuse the PvE and PvP combat messages and replace the subject, icon
 * and preview with seat data. SoPTitleChangedMessage reads the old and new title ids from its
 * event and loads a TitleChangeDetails for each valid one. It then turns the result into flags,
 * and UpdateMessaging maps those flags to localization keys for the subject, preview and body.
 * TitleChangeDetails loads a title's metadata, seat, gendered name and buff rows, and offers a
 * command that opens the seat's info panel.
 */
using GameClient.SeatsOfPower.FeedEvents;
using GameShared;
using Turbine;
using Turbine.Bindings.Converters;
using Turbine.Collections;
using Turbine.ComponentModel;
using UnityEngine;
using Turbine.Resources;

namespace GameClient
{
    /// <summary>
    /// Only the id and timestamp are set for an owner change; no subject or preview is filled.
    /// </summary>
    public class SoPOwnerChangedMessage : Message<SeatOfPowerOwnerChanged>
    {
        public SoPOwnerChangedMessage(SeatOfPowerOwnerChanged feedEvent)
            : base(feedEvent)
        {
        }

        public override PanelType PanelType
        {
            get
            {
                return PanelType.MessageSopChanged;
            }
        }
        
        protected override void UpdateMessage()
        {
            MessageId = EventData.Id;
            Timestamp = EventData.Timestamp;
        }
    }

    public class SoPPvECombatMessage : PvECombatMessage
    {
        /// <summary>
        /// The seat's thumbnail and localized friendly name replace the icon and preview; Subject
        /// is set in the UpdateMessage override.
        /// </summary>
        public SoPPvECombatMessage(SoPPvECombatEvent e) : base(e) 
        {
            PreviewIcon = e.SeatData.Thumbnail;
            Preview = LocalizationService.Current.Get(e.SeatData.FriendlyName, true);
        }

        protected override void UpdateMessage()
        {
            base.UpdateMessage();
            Subject = "SIEGE_RESULTS";
        }
    }

    public class SoPPvPCombatMessage : PvPCombatMessage
    {
        /// <summary>
        /// This class does not override UpdateMessage, so any later run of
        /// PvPCombatMessage.UpdateMessage sets Subject, Preview and PreviewIcon back to the battle
        /// values.
        /// </summary>
        public SoPPvPCombatMessage(SoPPvPCombatEvent e) : base(e)
        {
            PreviewIcon = e.SeatData.Thumbnail;
            Subject = "SIEGE_RESULTS";
            Preview = LocalizationService.Current.Get(e.SeatData.FriendlyName, true);
        }
    }

    public class SoPTitleChangedMessage : Message<SeatOfPowerTitleChanged>
    {
        private TitleChangeDetails oldDetails;
        private TitleChangeDetails newDetails;
        protected bool noTitle;
        protected bool hadPreviousTitle;
        protected bool hasNewTitle;
        protected bool liegeAction;
        protected string titleName;
        protected string messageBody;
        private KingdomMetaData kingdomData;

        public SoPTitleChangedMessage(SeatOfPowerTitleChanged feedEvent) : base(feedEvent)
        {
        }

        protected override void UpdateMessage()
        {
            // DataID.Invalid marks a missing title, so the details for that side stay null.
            if (EventData.OldTitleID != DataID.Invalid)
            {
                OldDetails = new TitleChangeDetails(EventData.OldTitleID)
                {
                };
            }

            if (EventData.TitleID != DataID.Invalid)
            {
                NewDetails = new TitleChangeDetails(EventData.TitleID)
                {
                };
            }

            KingdomMetaDataTable kingdomData = StaticDataProvider.Get<KingdomMetaDataTable>();
            // At least one title id must be valid. If both are invalid, oldDetails is null and
            // reading its seat throws.
            if (newDetails != null)
            {
                KingdomData = kingdomData.Get(newDetails.SeatData.Kingdom);
            }
            else
            {
                KingdomData = kingdomData.Get(oldDetails.SeatData.Kingdom);
            }

            MessageId = EventData.Id;
            Timestamp = EventData.Timestamp;
            LiegeAction = EventData.UserAction;
            HadPreviousTitle = EventData.OldTitleID != DataID.Invalid;
            // The new title's name wins when there is one; otherwise the lost title's name is
            // shown.
            TitleName = NewDetails != null ? NewDetails.TitleName : OldDetails.TitleName;

            // HasNewTitle needs a valid new id that differs from the old one. For example, old 5
            // and new 5 leave HasNewTitle false, and with HadPreviousTitle true, NoTitle becomes
            // true.
            if (EventData.OldTitleID != EventData.TitleID && EventData.TitleID != DataID.Invalid)
            {
                HasNewTitle = true;
            }

            // These flags are only ever set to true here, never reset, so a value from an earlier
            // call stays in place.
            if (HadPreviousTitle && !HasNewTitle)
            {
                NoTitle = true;
            }

            UpdateMessaging();
        }

        /// <summary>
        /// Chooses the body, preview and subject keys from LiegeAction combined with
        /// HadPreviousTitle and HasNewTitle. If neither title flag is set, all three keys stay
        /// empty.
        /// </summary>
        private void UpdateMessaging()
        {
            string msgBodyKey = string.Empty;
            string previewKey = string.Empty;
            string subjectKey = string.Empty;
            // Without a liege action, the change came from conquest or loss. Each branch below
            // sets all three keys, and the three conditions exclude one another.
            if (!LiegeAction)
            {
                if (HadPreviousTitle && !HasNewTitle)
                {
                    msgBodyKey = "TITLE_CHANGE_LOST_SUBJECT_1";
                    previewKey = "TITLE_CHANGE_LOST";
                    subjectKey = "TITLE_CHANGE_LOST_PREVIEW";
                }

                if (HadPreviousTitle && HasNewTitle)
                {
                    msgBodyKey = "TITLE_CHANGE_CONQUEST_2";
                    previewKey = "TITLE_CHANGE_CONQUERED_PREVIEW";
                    subjectKey = "TITLE_CHANGE_GAINED_PREVIEW";
                }

                if (!HadPreviousTitle && HasNewTitle)
                {
                    msgBodyKey = "TITLE_CHANGE_CONQUEST_3";
                    previewKey = "TITLE_CHANGE_CONQUERED_PREVIEW";
                    subjectKey = "TITLE_CHANGE_GAINED_PREVIEW";
                }
            }

            // A liege action means a promotion or a revocation rather than conquest.
            if (LiegeAction)
            {
                if (!HadPreviousTitle && HasNewTitle)
                {
                    msgBodyKey = "TITLE_CHANGE_PROMOTION";
                    previewKey = "TITLE_CHANGE_PROMOTION_PREVIEW";
                    subjectKey = "TITLE_CHANGE_GAINED_PREVIEW";
                }

                if (HadPreviousTitle && HasNewTitle)
                {
                    msgBodyKey = "TITLE_CHANGE_PROMOTION_1";
                    previewKey = "TITLE_CHANGE_PROMOTION_PREVIEW";
                    subjectKey = "TITLE_CHANGE_GAINED_PREVIEW";
                }

                if (HadPreviousTitle && !HasNewTitle)
                {
                    msgBodyKey = "TITLE_CHANGE_REVOKED";
                    previewKey = "TITLE_CHANGE_LOST";
                    subjectKey = "TITLE_CHANGE_REVOKED_PREVIEW";
                }
            }

            MessageBody = LocalizationService.Current.Get(msgBodyKey, true);
            // The preview is the localized preview text followed by a space and the title name.
            Preview = string.Format("{0} {1}", LocalizationService.Current.Get(previewKey, true), TitleName);
            Subject = LocalizationService.Current.Get(subjectKey, true);
        }

        public TitleChangeDetails OldDetails
        {
            get { return oldDetails; }
            set
            {
                SetProperty(ref oldDetails, value, "OldDetails");
            }
        }

        public TitleChangeDetails NewDetails
        {
            get { return newDetails; }
            set
            {
                SetProperty(ref newDetails, value, "NewDetails");
            }
        }

        public bool NoTitle
        {
            get { return noTitle; }
            set { SetProperty(ref noTitle, value, "NoTitle"); }
        }

        public bool HadPreviousTitle
        {
            get { return hadPreviousTitle; }
            set { SetProperty(ref hadPreviousTitle, value, "HadPreviousTitle"); }
        }

        public bool HasNewTitle
        {
            get { return hasNewTitle; }
            set { SetProperty(ref hasNewTitle, value, "HasNewTitle"); }
        }

        public bool LiegeAction
        {
            get { return liegeAction; }
            set { SetProperty(ref liegeAction, value, "LiegeAction"); }
        }

        public override PanelType PanelType
        {
            get { return PanelType.MessageTitleChangedDetail;}
        }

        public string TitleName
        {
            get { return titleName; }
            set { SetProperty(ref titleName, value, "TitleName"); }
        }

        public string MessageBody
        {
            get { return messageBody; }
            set { SetProperty(ref messageBody, value, "MessageBody"); }
        }

        public KingdomMetaData KingdomData
        {
            get { return kingdomData; }
            set { SetProperty(ref kingdomData, value, "KingdomData"); }
        }
    }

    /// <summary>
    /// Bindable details of a single title, built from its id through static data tables.
    /// </summary>
    public class TitleChangeDetails : NotificationObject
    {
        private TitleMetadata titleData;

        private ICommand openSoPDetailPanelCommand;
        
        private SeatOfPowerMetadata seatData;

        protected string titleName;

        private NotifyList<SeatOfPowerDetailTitleManager.TitleBuff> titleBuffs = new NotifyList<SeatOfPowerDetailTitleManager.TitleBuff>();

        /// <summary>
        /// Looks up the title, then the seat named by the title's SeatOfPowerID. An id that is not
        /// in the tables is not checked here.
        /// </summary>
        public TitleChangeDetails(long titleID)
        {
            TitleMetadataTable titles = StaticDataProvider.Get<TitleMetadataTable>();
            TitleData = titles.Get(titleID);
            SeatOfPowerTable seatData = StaticDataProvider.Get<SeatOfPowerTable>();
            SeatData = seatData.Get(titleData.SeatOfPowerID);

            PlayerModel playerModel = ServiceProvider.Current.GetService<PlayerModel>();
            // The title name follows the local player's avatar setting for female or male titles.
            if (playerModel.MyPlayer.AvatarDescription.UsesFemaleTitles)
            {
                TitleName = LocalizationService.Current.Get(titleData.FriendlyFemaleName, true);
            }
            else
            {
                TitleName = LocalizationService.Current.Get(titleData.FriendlyMaleName, true);
            }

            TitleBuffs.Clear();
            // Rows alternate highlighting: the first buff is not highlighted, the second is, the
            // third is not, and so on.
            bool highlight = false;
            foreach (var stat in titleData.TitleBuffs)
            {
                SeatOfPowerDetailTitleManager.TitleBuff buff = new SeatOfPowerDetailTitleManager.TitleBuff
                {
                    PropertyID = stat.Key,
                    Amount = stat.Value,
                    PropertyData = StaticDataProvider.Get<PropertyTable>().Get(stat.Key.ID),
                    HighlightRow = highlight,
                };
                highlight = !highlight;
                TitleBuffs.Add(buff);
            }
        }

        private void OpenSoPDetailPanel()
        {
            // The seat is read again from the table by the title's seat id, rather than from
            // SeatData.
            SeatOfPowerTable soTable = StaticDataProvider.Get<SeatOfPowerTable>();
            SeatOfPowerMetadata soPdata = soTable.Get(titleData.SeatOfPowerID);
            
            PanelOptions panelOpts = new PanelOptions();
            panelOpts.panelType = PanelType.SeatOfPowerInfo;
            panelOpts.ModelInitArg = soPdata;
            // The panel is pushed deferred, with the seat metadata as its init argument.
            ServiceProvider.Current.GetRequiredService<PanelViewService>().PanelViewStack.PushPanelDeferred(panelOpts);
        }

        public TitleMetadata TitleData
        {
            get { return titleData; }
            set
            {
                SetProperty(ref titleData, value, "TitleData");
            }
        }

        public ICommand OpenSoPDetailPanelCommand
        {
            get
            {
                // The command is created on first read and the same instance is reused after that.
                if (openSoPDetailPanelCommand == null)
                {
                    openSoPDetailPanelCommand = new RelayCommand(arg=> OpenSoPDetailPanel());
                }
                return openSoPDetailPanelCommand;
            }
        }

        public SeatOfPowerMetadata SeatData
        {
            get { return seatData; }
            set
            {
                SetProperty(ref seatData, value, "SeatData");
            }
        }

        public string TitleName
        {
            get { return titleName; }
            set { SetProperty(ref titleName, value, "TitleName"); }
        }

        public NotifyList<SeatOfPowerDetailTitleManager.TitleBuff> TitleBuffs
        {
            get { return titleBuffs; }
            set
            {
                SetProperty(ref titleBuffs, value, "TitleBuffs");
            }
        }
    }
}
