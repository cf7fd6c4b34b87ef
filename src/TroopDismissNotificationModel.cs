/*
 * Builds the dismissal notification. Power is read from the unit as a troop definition, or
 * otherwise as a trap definition, and is reported as a negative total.
 */
using GameClient;
using GameShared;
using GameShared.Combat;
public class TroopDismissNotificationModel : NotificationModel, IPowerNotificationModel {
    #region IPowerNotificationModel
    public long PowerChanged { get; set; }
    #endregion

    public TroopDismissNotificationModel(ICombatUnit troop, int count) {
        var locService = LocalizationService.Current;
        double power = 0;
        if (troop as TroopDef != null) {
            var td = troop as TroopDef;
            power = td.Power;
        }
        else {
            var td = troop as TrapDef;
            power = td.Power;
        }
        // For example, power 4 for 5 units gives -20. Fractions truncate toward zero, so -7.5
        // becomes -7.
        PowerChanged = (long)(power * count * -1); // powersource is supposed to be negative when dismissing
        TitleText = locService.Get("TROOPS_DISMISSED");
        DescText = string.Format("{0} {1}", count, locService.Get(troop.FriendlyName));
        SpriteName = troop.Icon;
    }
}
