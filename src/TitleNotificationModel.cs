/*
 * Builds title-change notification text from a title event. An invalid title ID produces only the
 * revoked message. Otherwise, the title's seat of power decides between the conquer and
 * congratulation messages, and the description, icon and power come from the title's static data.
 */
using GameClient;
using GameClient.SeatsOfPower.FeedEvents;
using GameShared;

public class TitleNotificationModel : NotificationModel, IPowerNotificationModel {
    #region IPowerNotificationModel
    public long PowerChanged { get; set; }
    #endregion

    public TitleNotificationModel(SeatOfPowerTitleChanged titleChangeEvent) {
        if (DataID.Invalid == titleChangeEvent.TitleID) {
            TitleText = LocalizationService.Current.Get("NOTICE_TITLE_REVOKED");
        }
        else {
            var titleDefs = StaticDataProvider.Get<TitleMetadataTable>();
            var titleDef = titleDefs.Get(titleChangeEvent.TitleID);
            var sopTable = StaticDataProvider.Get<SeatOfPowerTable>();
            // Conquer is chosen when this title is the owner title of the seat it belongs to.
            if (sopTable.Get(titleDef.SeatOfPowerID).OwnerTitle == titleChangeEvent.TitleID) {
                TitleText = LocalizationService.Current.Get("NOTICE_TITLE_CONQUER");
            }
            else {
                TitleText = LocalizationService.Current.Get("NOTICE_TITLE_CONGRATS");
            }
            var avatar = PlayerModel.Current.MyPlayer.AvatarDescription;
            // The female or male name is picked to match the player's avatar.
            DescText = avatar.UsesFemaleTitles ? titleDef.FriendlyFemaleName : titleDef.FriendlyMaleName;
            SpriteName = titleDef.IconSmall;
            // Power is cast to long, which truncates any fraction.
            PowerChanged = (long)titleDef.Power;
        }
    }
}
