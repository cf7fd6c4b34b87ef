/*
 * Level-up panel for the lord. Its level is the quest's stat goal parsed as an integer, and the
 * city camera's UI elements are hidden while the panel is enabled and shown again when it is
 * disabled.
 */
using UnityEngine;
using Turbine;
using Turbine.ComponentModel;
using Turbine.Logging;
using GameShared;

public class LordLevelUpPanelView : LevelUpPanelView, IInitializable
{
    protected Turbine.Logging.ILogger Log { get; set; }

    public override void Initialize(object arg, object panelType)
    {
        Log = Turbine.Logging.ILogManagerExtensions.GetLogger<LordLevelUpPanelView>(Turbine.Logging.LogManager.Current);
        Log.Warn("LordLevelUpPanelView - Initializing Lord Level UP PanelView");
        base.Initialize(arg, panelType);
        Log.Warn("LordLevelUpPanelView - base initialize finished");
        // This must follow base.Initialize, which sets Quest. A non-numeric StatGoal makes
        // int.Parse throw.
        Level = int.Parse(this.Quest.QuestData.StatGoal);
        Log.Warn("LordLevelUpPanelView - Got StatGoal");
    }

    private void OnEnable()
    {
        GameClient.CameraCollectionService.Current.GetCamera<GameClient.GameCameraDirector>(GameClient.eGameMode.City).ToggleUIElements(false);
    }

	private void OnDisable()
    {
        GameClient.CameraCollectionService.Current.GetCamera<GameClient.GameCameraDirector>(GameClient.eGameMode.City).ToggleUIElements(true);
    }
}
