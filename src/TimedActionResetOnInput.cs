/*
 * Calls ResetTimer whenever the user taps on UI, stops the timer during game mode transitions, and
 * starts or stops it as panel views open and close. Start subscribes to the GameModeManager
 * transition events and to the PanelViewStack property change. OnDestroy unsubscribes from them in
 * reverse order. Each frame, Update checks for a tap. On touch devices, a tap is a touch whose tap
 * count is above zero and whose position is over UI. Otherwise, a tap is a mouse press that starts
 * over UI and is released close to where it started. The input handler is created on the first
 * check and reused after that.
 */
using GameClient;
using UnityEngine;

/// <summary>
/// Extends TimedAction. When the action times out, any user input resets the time.
/// </summary>
/// <seealso cref="TimedAction" />
public class TimedActionResetOnInput : TimedAction
{
    /// <summary>
    /// The distance between press and release must be below this value for a mouse press to count
    /// as a tap. A longer drag does not reset the timer.
    /// </summary>
    private static readonly float MouseTapDistanceThreshold = 5.0f;

    // Position of the pointer when the pointer is pushed down
    // Only used for mouse and keyboard input handlers
    private Vector3? tapStartPosition;
    private ICameraInputHandler inputHandler;

    /// <summary>
    /// Called when the instance is being loaded.
    /// </summary>
    protected override void Start()
    {
        base.Start();
        SubscribeToListeners(subscribe: true);
    }

    /// <summary>
    /// Called when the object is being destroyed.
    /// </summary>
    protected override void OnDestroy()
    {
        base.OnDestroy();
        // Unsubscribing is skipped when GameModeManager.Current is null, and any exception thrown
        // here is swallowed so that destruction still completes.
        try
        {
            if (GameModeManager.Current == null)
            {
                return;
            }

            SubscribeToListeners(subscribe: false);
        }
        catch
        {
        }
    }

    /// <summary>
    /// Subscribe or unsubscribe to Game Mode Manager events.
    /// </summary>
    /// <param name="subscribe">Value indicating whether to subscribe or unsubscribe from events.</param>
    private void SubscribeToListeners(bool subscribe)
    {
        if (subscribe)
        {
            GameModeManager.Current.GameModeTransitionStart += GameModeManager_GameModeTransitionStart;
            GameModeManager.Current.GameModeTransitionComplete += GameModeManager_GameModeTransitionComplete;
            PanelViewService.Current.PanelViewStack.PropertyChanged += PanelViewStack_PropertyChanged;
        }
        else
        {
            PanelViewService.Current.PanelViewStack.PropertyChanged -= PanelViewStack_PropertyChanged;
            GameModeManager.Current.GameModeTransitionComplete -= GameModeManager_GameModeTransitionComplete;
            GameModeManager.Current.GameModeTransitionStart -= GameModeManager_GameModeTransitionStart;
        }
    }

    private void Update()
    {
        CheckInput();
    }

    private void GameModeManager_GameModeTransitionStart(object sender, GameModeTransitionEventArgs e)
    {
        StopTimer();
    }

    private void GameModeManager_GameModeTransitionComplete(object sender, GameModeTransitionEventArgs e)
    {
        ResetTimer();
    }

    private void PanelViewStack_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // The timer runs only while CurrentPanelType is None, so it is paused for as long as any
        // panel view is showing.
        PanelViewStack stack = (PanelViewStack)sender;

        // make sure timer is not running while a panel view is showing.
        if (stack.CurrentPanelType == PanelType.None)
        {
            StartTimer();
        }
        else
        {
            StopTimer();
        }
    }

    private void CheckInput()
    {
        if (HasTappedOnUI())
        {
            ResetTimer();
        }
    }

    private bool HasTappedOnUI()
    {
        if (Input.touchSupported)
        {
            return HasTappedUsingTouch();
        }

        return this.HasTappedUsingMouse();
    }

    private bool HasTappedUsingTouch()
    {
        try
        {
            if (UnityEngine.EventSystems.EventSystem.current == null)
            {
                return false;
            }

            if (this.inputHandler == null)
            {
                // The handler type is fixed by whichever path creates it first.
                // Input.touchSupported chooses the path, so touch devices get the touch handler.
                this.inputHandler = new CameraTouchInputHandler();
            }

            // Returns true only when at least one touch has a tap count above zero and the focus
            // position is over UI.
            return Input.touchCount > 0 && Input.GetTouch(0).tapCount > 0
                ? this.IsPointerOverUI()
                : false;
        }
        catch (System.Exception ex)
        {
            this.Logger.Error(ex.ToString());
            return false;
        }
    }

    private bool HasTappedUsingMouse()
    {
        try
        {
            if (this.inputHandler == null)
            {
                this.inputHandler = new CameraMouseAndKeyboardInputHandler();
            }

            if (UnityEngine.EventSystems.EventSystem.current == null)
            {
                return false;
            }

            // A press is recorded only when it lands on UI. A release with no recorded start
            // therefore returns false.
            if (this.inputHandler.GetPointerDown)
            {
                bool overUI = CameraDirectorUtils.IsPointerOverUI(this.inputHandler.FocusPosition);
                if (overUI)
                {
                    this.tapStartPosition = this.inputHandler.FocusPosition;
                }
            }

            if (this.inputHandler.GetPointerUp && this.tapStartPosition.HasValue)
            {
                Vector3 tapStart = this.tapStartPosition.Value;
                // The start is cleared on every matching release. For example, a press at (100,
                // 100) and a release at (103, 104) are 5 apart, which is not below the threshold,
                // so this is no tap.
                this.tapStartPosition = null;
                return Vector3.Distance(tapStart, this.inputHandler.FocusPosition) < MouseTapDistanceThreshold;
            }
        }
        catch (System.Exception ex)
        {
            this.Logger.Error(ex.ToString());
            return false;
        }

        return false;
    }

    private bool IsPointerOverUI()
    {
        return CameraDirectorUtils.IsPointerOverUI(this.inputHandler.FocusPosition);
    }
}
