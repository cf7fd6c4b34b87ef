/*
 * Builds a research completion notification whose PowerChanged is the power of the new tech level
 * minus that of the previous level.
 */
using GameClient;
using GameShared;
using UnityEngine;

public class ResearchNotificationModel : GameClient.NotificationModel, IPowerNotificationModel
{
    public ResearchNotificationModel(ResearchModelEntry entry)
    {
        TitleText = LocalizationService.Current.Get("RESEARCH_COMPLETED");
        DescText = LocalizationService.Current.Get(entry.TechStaticData.Name);
        SpriteName = entry.TechStaticData.Icon;

        // Tech levels are indexed from zero here, so Level 3 reads index 2 and subtracts index 1,
        // while Level 1 subtracts nothing.
        int newTechPower = entry.TechStaticData.GetPowerForTechLevel(entry.Level - 1);
        int oldTechPower = 0;
        // If we're not at level 1, get the old power
        if (entry.Level >= 2)
        {
            oldTechPower = entry.TechStaticData.GetPowerForTechLevel(entry.Level - 2);
        }
        PowerChanged = newTechPower - oldTechPower;
    }

    public long PowerChanged { get; set; }
}
