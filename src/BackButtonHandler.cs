/*
 * Escape key presses close the topmost open UI layer. The order is the feedback stack first, then
 * the panel queue, then the panel stack. When none of them holds a panel, a localized quit
 * confirmation is shown, and confirming it quits the application. Awake takes the three container
 * references from PanelViewService.Current. They are replaced whenever the service raises its
 * change events, so each press acts on the instances the service last reported.
 */
using GameClient;
using UnityEngine;

public class BackButtonHandler : MonoBehaviour
{
    private PanelViewStack panelStack;
    private PanelViewQueue panelQueue;
    private FeedbackStack feedbackStack;

    private const string QUIT_GAME_TITLE = "QUIT_GAME_TITLE";
    private const string QUIT_GAME_MESSAGE = "QUIT_GAME_MESSAGE";

    private static Turbine.Logging.ILogger Logger = Turbine.Logging.LogManager.GetLogger<BackButtonHandler>();

    void Awake ()
    {
        // Without the service, the three fields stay unassigned and none of the change events are
        // subscribed.
        if (GameClient.PanelViewService.Current == null)
        {
            Logger.Error("No PanelViewService! The back button will not function correctly!");
            return;
        }

        panelStack = PanelViewService.Current.PanelViewStack;
        panelQueue = PanelViewService.Current.PanelViewQueue;
        feedbackStack = PanelViewService.Current.FeedbackStack;
        // These subscriptions keep the cached references in step when the service swaps a
        // container for a new instance.
        PanelViewService.Current.OnPanelViewQueueChanged += QueueChanged;
        PanelViewService.Current.OnPanelViewStackChanged += StackChanged;
        PanelViewService.Current.OnFeedbackStackChanged += FeedbackChanged;
    }

    void QueueChanged(PanelViewQueue obj)
    {
        panelQueue = obj;
        Logger.Trace("Set new PanelStackQueue");
    }

    void StackChanged(PanelViewStack obj)
    {
        panelStack = obj;
        Logger.Trace("Set new PanelViewStack");
    }

    void FeedbackChanged(GameClient.FeedbackStack obj)
    {
        feedbackStack = obj;
        Logger.Trace("Set new FeedbackStack");
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            OnBackButton();
        }
    }

    private void OnBackButton()
    {
        // Each branch returns after closing one item, so a single press removes exactly one layer,
        // starting with feedback panels.
        if (feedbackStack.StackSize > 0)
        {
            Logger.Trace("Back Button Pressed, popping panel from feedback panel: {0}", feedbackStack.CurrentPanelType);
            feedbackStack.PopPanel();
            return;
        }

        // The queue counts as open when its current panel type is not None, unlike the stacks,
        // which are checked by StackSize.
        if (panelQueue.CurrentPanelType != PanelType.None)
        {
            Logger.Trace("Back Button Pressed, popping panel from queue: {0}", panelQueue.CurrentPanelType);
            panelQueue.ClosePanel();
            return;
        }

        if (panelStack.StackSize > 0)
        {
            Logger.Trace("Back Button Pressed, popping panel from panel: {0}", panelStack.CurrentPanelType);
            panelStack.PopPanel();
            return;
        }

        //We're at the base. Ask if they'd like to quit.
        var confirmDialogText = LocalizationService.Current.Get(QUIT_GAME_MESSAGE);
        var confirmTitleText = LocalizationService.Current.Get(QUIT_GAME_TITLE);
        // OnConfirmQuit is passed as the confirm callback, so the application quits only if the
        // player accepts the dialog.
        DialogUtils.ConfirmDialog(confirmDialogText, null, null, confirmTitleText, null, null, null, OnConfirmQuit);
    }

    void OnConfirmQuit()
    {
        Application.Quit();
    }
}
