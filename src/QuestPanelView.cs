/*
 * Requests a quest refresh from the quest model whenever this panel is about to show.
 */
using GameClient;
using GameShared;
using Turbine;

public class QuestPanelView : PanelView
{
    public override void WillShow()
    {
        Turbine.ServiceProvider.Current.GetRequiredService<QuestModel>().GetQuestsDeferred();
    }
}
