/*
 * Builds the notification for newly trained troops or built traps. Traps and other units read
 * power from different tables, and the text shows the count and the localized unit name.
 */
using GameClient;
using GameShared;
using GameShared.Combat;
public class TroopCollectNotificationModel : NotificationModel, IPowerNotificationModel {
    #region IPowerNotificationModel
    public long PowerChanged { get; set; }
    #endregion

    public TroopCollectNotificationModel(ICombatUnit troop, int count) {
        var locService = LocalizationService.Current;
        if (troop.CombatClass == CombatClass.Trap) {
            var td = StaticDataProvider.Get<TrapTable>().Get(troop.DID);
            // Total power is unit power times count, then truncated. For example, power 2.5 for 3
            // units gives 7.5, which is stored as 7.
            PowerChanged = (long)(td.Power * count);
            TitleText = locService.Get("TRAPS_BUILT");
        }
        else {
            var td = StaticDataProvider.Get<TroopTable>().Get(troop.DID);
            PowerChanged = (long)(td.Power * count);
            TitleText = locService.Get("TROOPS_TRAINED");
        }
        DescText = string.Format("{0} {1}", count, locService.Get(troop.FriendlyName));
        SpriteName = troop.Icon;
    }
}
