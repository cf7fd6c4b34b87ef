/*
 * HUD panel that tracks one march and shows its state, a progress ratio and whether it can be
 * recalled. Initialize and the switch command set MarchObject, whose setter records marchId and
 * the duration of the current leg. While the panel is shown it listens for march cache updates and
 * re-reads the march by id. Each frame Update recomputes progress, and once the march arrives it
 * reloads it from the cache, hiding the panel when no march remains. MarchState decides both
 * CanGoHome and whether the recall command can run.
 */
using UnityEngine;
using Turbine;
using GameClient;
using Turbine.ComponentModel;
using System;
using GameShared.Map;

using MapCoordinate = GameShared.Map.MapCoord;
using GameClient.Map;
using GameShared;
public class MarchHUDDialog : PanelView, IInitializable
{
    public void Initialize(object arg, object panelType)
    {
        // This uses the same clear-then-set sequence as OnMarchesUpdated. The cast throws if arg
        // is a non-null object of another type.
        MarchObject = null;
        MarchObject = (MarchResponseObject)arg;
    }

    #region SwitchMarch Command
    private ICommand switchMarchCommand;
    public ICommand SwitchMarchCommand
    {
        get
        {
            if (switchMarchCommand == null)
            {
                switchMarchCommand = new RelayCommand
                ((arg) =>
                {
                    // The command argument becomes the new tracked march.
                    Initialize(arg, null);
                }
                );
            }
            return switchMarchCommand;
        }
    }
    #endregion

    private MarchResponseObject marchObject;
    private String marchState;
    private float progressRatio;
    private bool canGoHome;
    private TimeSpan currentTimeSpan;
    /// <summary>
    /// A value of -1 means no march is tracked, and OnMarchesUpdated skips its refresh in that
    /// case.
    /// </summary>
    private long marchId = -1;


    #region Properties
    public MarchResponseObject MarchObject
    {
        get { return marchObject; }
        set 
        { 
            SetProperty(ref marchObject, value);

            if(marchObject != null)
            {
                marchId = marchObject.id;

                if (marchObject.IsWaiting == false)
                {
                    // This is the length of the current leg. Example: a last change at 10:00:00
                    // and a next change at 10:02:30 give 2.5 minutes.
                    CurrentTimeSpan = marchObject.clientNextStateChange - marchObject.lastStateChange;
                }
                else
                {
                    // MinValue marks a waiting march or no march at all. It is not zero, so it
                    // never triggers the zero-duration branch in Update.
                    CurrentTimeSpan = TimeSpan.MinValue;
                }
            }
            else
            {
                marchId = -1;
                CurrentTimeSpan = TimeSpan.MinValue;
            }
        }
    }

    public String MarchState
    {
        get { return marchState; }
        set 
        { 
            SetProperty(ref marchState, value);
            // Only the exact string "WAITING" enables going home. Any other value, including null,
            // disables it.
            CanGoHome = (MarchState == "WAITING");
            // Re-runs CanRecall so that anything bound to the command follows the new state.
            OpenRecallCommand.SafeUpdate();
        }
    }

    public float ProgressRatio
    {
        get { return progressRatio; }
        set { SetProperty(ref progressRatio, value); }
    }

    public bool CanGoHome
    {
        get { return canGoHome; }
        set { SetProperty(ref canGoHome, value); }
    }

    public TimeSpan CurrentTimeSpan
    {
        get { return currentTimeSpan; }
        set { SetProperty(ref currentTimeSpan, value); }
    }
    #endregion

    #region Open Recall Command
    private ICommand openRecallCommand;
    public ICommand OpenRecallCommand
    {
        get
        {
            if (openRecallCommand == null)
            {
                openRecallCommand = new RelayCommand
                ((arg) =>
                {
                    OpenRecall();
                },
                (arg) =>
                {
                    return CanRecall();
                });
            }
            return openRecallCommand;
        }
    }

    void OpenRecall()
    {
        PanelOptions options = new PanelOptions();
        options.panelType = PanelType.MarchRecallDialog;
        options.ModelInitArg = MarchObject;
        // The dialog hides itself before the recall dialog is queued with the same march.
        Hide();
        PanelViewService.Current.PanelViewQueue.EnqueuePanel(options);
        
    }

    private bool CanRecall()
    {
        // Recall is allowed only while the state is exactly "MARCHING".
        return (MarchState == "MARCHING");
    }

    #endregion

    #region Panel View Methods

    public override void WillShow()
    {
        base.WillShow();
        // The handler is attached only while the panel is shown, and DidHide removes it. WillShow
        // and DidHide must stay paired, or the handler is added more than once.
        MyMarchesCache.Current.OnMarchesUpdated += OnMarchesUpdated;
    }

    public override void DidHide()
    {
        base.DidHide();

        MyMarchesCache.Current.OnMarchesUpdated -= OnMarchesUpdated;
    }

    #endregion

    #region Marches Updated

    void OnMarchesUpdated()
    {
        if (marchId != -1)
        {
            //Grab id first, it gets set to -1 when we null out MarchObject.
            long id = marchId;

            //If the cache gets repopulated, this object becomes invalid,
            //but is still referenced. So, we need to clear the old one and
            //get the new one.
            MarchObject = null;
            // This returns null if the cache no longer has the march, and Update then hides the
            // panel on the next frame.
            MarchObject = MyMarchesCache.Current.GetMarchWithId(id);
        }
    }

    #endregion

    void Update()
    {
        // While no march is tracked, Hide is called every frame.
        if (this.MarchObject == null)
        {
            Hide();
            return;
        }

        // Is it waiting?
        if(this.MarchObject.IsWaiting)
        {
            this.ProgressRatio = 0;
        }
        else
        {
            // A zero-length leg counts as complete at once, without reading TimeRatio.
            if(currentTimeSpan.TotalSeconds != 0)
            {
                this.ProgressRatio = this.MarchObject.TimeRatio;
            }
            else
            {
                this.ProgressRatio = 1;
            }
        }

        // Still marching/attacking/whatever
        if (this.ProgressRatio < 1.0f)
        {
            // Progress below 1 means the march is still under way. From 1 on, the march is re-read
            // from the cache by id every frame, which hides the panel once the cache no longer
            // holds it.
            return;
        }
        
        // Arrived!
        MarchObject = MyMarchesCache.Current.GetMarchWithId(marchId);
    }
}
