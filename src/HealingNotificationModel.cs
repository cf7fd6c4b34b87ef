/*
 * Builds a troops-healed notice from a map of troop data id to count. The description is the total
 * troop count, and PowerChanged is the sum of each troop type's unit power times its count.
 */
using System.Collections.Generic;
using GameClient;
using GameShared;
using GameShared.Combat;

/// <summary>
/// Notice of troops healed, with the power they bring back (unit power times count).
/// </summary>
public class HealingNotificationModel : GameClient.NotificationModel, IPowerNotificationModel
{
    public HealingNotificationModel(IDictionary<DataID, int> troops)
    {
        LocalizationService local = LocalizationService.Current;
        TitleText = local.Get("TROOPS_HEALED");

        int count = 0;
        double power = 0;
        TroopTable troopTable = StaticDataProvider.Get<TroopTable>();
        foreach (KeyValuePair<DataID, int> troop in troops)
        {
            count += troop.Value;
            var troopDef = troopTable.Get((long)troop.Key);
            // Troop types missing from the troop table still add to the count but add no power.
            if (troopDef != null)
            {
                power += troopDef.Power * troop.Value;
            }
        }
        DescText = count.ToString();
        // The cast truncates toward zero, so a summed power of 12.9 is reported as 12.
        PowerChanged = (long)power;
    }

    public long PowerChanged { get; set; }
}
