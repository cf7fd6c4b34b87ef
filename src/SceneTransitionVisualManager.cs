/*
 * Runs game mode transitions as a promise chain. It fades out and blocks UI input, asks
 * GameModeManager to switch mode, and waits for mode-specific setup such as combat map terrain. It
 * then plays an end animation and unblocks input. TransitionScenesDeferred is the main entry; it
 * rejects same-mode requests and targets whose asset bundles have not finished loading.
 * SceneTranstionWrapperDeferred locks camera control and clears panels and selection around the
 * whole chain. The static Instance, set in Awake, is how other components reach this manager, and
 * fadeDeferred lets overlapping fades share one coroutine.
 */
using System.Collections;
using Turbine.Logging;
using Turbine;
using GameShared.Map;
using Turbine.Assets;
using Turbine.Resources;

using ILogger = Turbine.Logging.ILogger;
using Turbine.Threading.Deferrable;

using GameClient;

using UnityEngine;

using System;
using System.Collections.Generic;

/// <summary>
/// Manages the visuals for transitioning between game modes, animates the transition,
/// and is the entry point for transitions between scenes.
/// </summary>
public partial class SceneTransitionVisualManager : MonoBehaviour
{
    /// <summary>
    /// Set by the most recent Awake; it is null until one runs.
    /// </summary>
    public static SceneTransitionVisualManager Instance;

    /// <summary>
    /// Overlay shown during the transition; it is activated after fadeDelay and deactivated when
    /// finishing or on error.
    /// </summary>
    [SerializeField] private GameObject m_SceneTransitionGO;

    /// <summary>
    /// Seconds waited after activating the overlay before the fade promise succeeds.
    /// </summary>
    [SerializeField] private float sceneTransitionDelay = 0.25f;
    /// <summary>
    /// Seconds the end animation gets before the overlay is hidden and input unblocked.
    /// </summary>
    [SerializeField] private float sceneTransitionReset = 1f;
    /// <summary>
    /// Seconds between starting the fade animation and activating the overlay.
    /// </summary>
    [SerializeField] private float fadeDelay = 0.25f;
    /// <summary>
    /// Kept so a fade still pending can be handed to a second caller instead of starting a new
    /// coroutine.
    /// </summary>
    private Deferred fadeDeferred;

    /// <summary>
    /// Both the lock and the unlock of camera control pass this same value.
    /// </summary>
    private static readonly string INPUT_BLOCKER_REASON = "SceneTransition";

    private ILogger Log;

    void Awake()
    {
        Instance = this;
        Log = LogManager.GetLogger<SceneTransitionVisualManager>();
    }
    
    /// <summary>
    /// Entry point for changing to the combat map. When already on the combat map,
    /// only moves the camera to the target location and clears the panels.
    /// </summary>
    public IPromise TransitionToCombatMapSceneDeferred(MapRect? targetLoc = null, Action followUp = null)
    {
        // Already on the combat map: there is no fade, only a camera move and panel clear, and
        // followUp is not called on this path.
        if (GameModeManager.Current.CurrentMode == eGameMode.CombatMap)
        {
            if (targetLoc.HasValue) { CameraMoveTo(targetLoc.Value); }
            
            PanelViewService.Current.PanelViewStack.ClearPanels();
            return Promise.Success;
        }
        else
        {
            // followUp runs once the transition settles, whether it succeeded or failed.
            return TransitionScenesDeferred(eGameMode.CombatMap, targetLoc)
                .Always((ex) => {
                    if (followUp != null) { followUp(); }
                });
        }
    }

    public IPromise TransitionScenesDeferred(eGameMode nextMode, MapRect? targetMapLocation = null)
    {
        eGameMode curGameMode = GameModeManager.Current.CurrentMode;
        // A same-mode request clears panels and succeeds at once, so callers can request a mode
        // without checking the current one first.
        if (curGameMode == nextMode)
        {
            PanelViewService.Current.PanelViewStack.ClearPanels();
            Log.Trace("Ignoring request to transition game mode {0}, already in mode.", nextMode);
            return Promise.FromSuccess();
        }
        else if (!CanTransition(nextMode))
        {
            // CanTransition has already shown the unavailable dialog; the caller only receives a
            // failed promise.
            return Promise.FromException(new System.InvalidOperationException("Scene cannot transition"));
        }

        // Order matters: the fade covers the screen before the mode switch, setup waits for the
        // new mode, and finishing hides the overlay last. A failure in any step skips the
        // remaining steps and is logged and rethrown to the wrapper.
        return SceneTranstionWrapperDeferred(() => FadeOutDeferred()
            .ThenWaitFor(() => GameModeManager.Current.TransitionToGameModeDeferred(nextMode))
            .ThenWaitFor(() => GameModeSetupDeferred(nextMode, targetMapLocation))
            .ThenWaitFor(() => FinishTransitionDeferred(nextMode))
            .Catch((exception) =>
            {
                Log.Error("Error transitioning scenes: {0}", exception);
                throw exception;
            }));
    }

    private bool CanTransition(eGameMode targetGameMode)
    {
        // Modes other than Kingdom and CombatMap are always allowed.
        bool result = true;
        var loadingProgress = ServiceProvider.Current.GetRequiredService<LoadingProgressService>();

        if (targetGameMode == eGameMode.Kingdom)
        {
            if (loadingProgress != null)
            {
                try
                {
                    // If the entry is not an ILoadAssetBundlesProgress, the cast gives null and
                    // the transition stays allowed; an exception from the lookup blocks it.
                    var progressObject = loadingProgress.Progress["KingdomMap"] as ILoadAssetBundlesProgress;
                    if(progressObject != null)
                    {
                        // The transition is blocked until the scene's loading reports completed,
                        // and the log gives loaded versus total bundles, resources and bytes.
                        result = progressObject.IsCompleted;

                        if (!result)
                        {
                            Log.Error("KingdomMap scene transition blocked:\nbundles: {0} of {1}\nresources: {2} of {3}\nbytes: {4} of {5}",
                                progressObject.AssetBundlesLoaded, progressObject.TotalAssetBundlesToLoad,
                                progressObject.ResidentResources, progressObject.TotalResourcesToMakeResident,
                                progressObject.ResidentBytes, progressObject.TotalBytesToMakeResident);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any exception while reading progress blocks the transition instead of
                    // letting it through.
                    Log.Info("KingdomMap ProgressObject is likely null: {0}", ex);
                    result = false;
                }
            }
        }
        if (targetGameMode == eGameMode.CombatMap)
        {
            if (loadingProgress != null)
            {
                try
                {
                    // Same check as for Kingdom, against the combat map's loading entry.
                    var progressObject = loadingProgress.Progress["CombatMap"] as ILoadAssetBundlesProgress;
                    if (progressObject != null)
                    {
                        result = progressObject.IsCompleted;

                        if (!result)
                        {
                            Log.Error("CombatMap scene transition blocked:\nbundles: {0} of {1}\nresources: {2} of {3}\nbytes: {4} of {5}",
                                progressObject.AssetBundlesLoaded, progressObject.TotalAssetBundlesToLoad,
                                progressObject.ResidentResources, progressObject.TotalResourcesToMakeResident,
                                progressObject.ResidentBytes, progressObject.TotalBytesToMakeResident);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Info("CombatMap ProgressObject is likely null: {0}", ex);
                    result = false;
                }
            }
        }

        if(!result)
        {
            // Shown for any blocked target, so the player gets a message instead of a silent
            // no-op.
            DialogUtils.CreateCookie(
                LocalizationService.Current.Get("ERROR_SCENE_UNAVAILABLE_TITLE"),
                LocalizationService.Current.Get("ERROR_SCENE_UNAVAILABLE_MESSAGE"),
                DialogUtils.CookieType.MED);
        }

        return result;
    }

    /// <summary>
    /// Locks camera control and clears panels and selection while the given transition runs,
    /// unlocking camera control once it completes or fails.
    /// </summary>
    private IPromise SceneTranstionWrapperDeferred(Func<IPromise> transitionDeferred)
    {
        // The director is captured once so the same instance is unlocked later, even if the active
        // camera changes during the transition.
        var director = CameraCollectionService.Current.GetActiveCamera<GameCameraDirector>();
        director.LockCameraControl(INPUT_BLOCKER_REASON, true);

        // Both panel collections and the building selection are cleared before the chain starts,
        // so nothing from the old mode stays open.
        PanelViewService.Current.PanelViewStack.ClearPanels();
        PanelViewService.Current.PanelViewQueue.ClearPanels();
        ServiceProvider.Current.GetRequiredService<BuildingSelectionService>().ClearSelection();

        try
        {
            // The Catch undoes what a failed step may leave behind (overlay shown, fade on, UI
            // input blocked) and rethrows so the caller still sees the failure. Always then
            // unlocks the camera on either outcome.
            return transitionDeferred()
                .Catch((ex) =>
                {
                    Log.Error("Error while transitioning: {0}", ex);
                    m_SceneTransitionGO.SetActive(false);
                    gameObject.GetComponent<Animator>().SetBool("Fade", true);
                    UIEventManager.Unblock(this);
                    throw ex;
                })
                .Always((ex) => { director.LockCameraControl(INPUT_BLOCKER_REASON, false); });
        }
        catch (Exception ex)
        {
            // Handles exceptions thrown synchronously while building the chain, when no promise
            // exists yet, so the camera is unlocked here directly.
            Log.Error("Error while transitioning: {0}", ex);
            director.LockCameraControl(INPUT_BLOCKER_REASON, false);
            return Promise.FromException(ex);
        }
    }

    #region - Scene Tranistion Deferrables -

    private IPromise FadeOutDeferred()
    {
        // A second request during a fade returns the pending promise instead of starting another
        // coroutine.
        if (fadeDeferred != null && fadeDeferred.Promise.IsPending)
        {
            return fadeDeferred.Promise;
        }

        fadeDeferred = new Deferred();
        StartCoroutine(DoFadeCoroutine(fadeDeferred));
        return fadeDeferred.Promise;
    }

    private IEnumerator DoFadeCoroutine(Deferred fadeDeferred)
    {
        try
        {
            // Input stays blocked until DoFinishTransition or the wrapper's error handler unblocks
            // it.
            UIEventManager.Block(this);
            gameObject.GetComponent<Animator>().SetBool("Fade", false);
        }
        catch (Exception ex)
        {
            // Failing the deferred stops the chain, and the wrapper's Catch restores the visuals.
            fadeDeferred.Fail(ex);
            yield break;
        }

        // Each yield sits outside a try block because C# forbids yield return inside a try that
        // has a catch clause.
        yield return new WaitForSeconds(fadeDelay);

        try
        {
            m_SceneTransitionGO.SetActive(true);
        }
        catch (Exception ex)
        {
            fadeDeferred.Fail(ex);
            yield break;
        }

        yield return new WaitForSeconds(sceneTransitionDelay);

        // Succeeds after both waits, fadeDelay plus sceneTransitionDelay, which is 0.5 s with the
        // defaults.
        fadeDeferred.Succeed();
    }

    private IPromise GameModeSetupDeferred(eGameMode nextMode, MapRect? targetMapLocation = null)
    {
        IPromise result;

        if (nextMode == eGameMode.CombatMap)
        {
            // The camera is moved before the terrain wait starts.
            if (targetMapLocation.HasValue) { CameraMoveTo(targetMapLocation.Value); }

            var mapPresenter = ServiceProvider.Current.GetRequiredService<MapPresenter>();
            // If terrain loading has already completed, the step waits on
            // TrackNextTerrainRenderDeferred; otherwise it waits on the loading promise itself.
            if (mapPresenter.TerrainLoadingPromise.IsCompleted)
            {
                result = mapPresenter.TrackNextTerrainRenderDeferred();
            }
            else
            {
                result = mapPresenter.TerrainLoadingPromise;
            }
        }
        else
        {
            // Modes other than the combat map need no setup step.
            result = Promise.Success;
        }

        return result;
    }

    private void CameraMoveTo(MapRect targetMapLocation)
    {
        var translationControl = CameraCollectionService.Current.GetActiveCamera<GameCameraDirector>().TranslationControl;
        translationControl.MoveTo(targetMapLocation);
    }

    private IPromise FinishTransitionDeferred(eGameMode nextMode)
    {
        Deferred sceneTransitionDeferred = new Deferred();
        StartCoroutine(DoFinishTransition(nextMode, sceneTransitionDeferred));
        return sceneTransitionDeferred.Promise;
    }

    private IEnumerator DoFinishTransition(eGameMode nextMode, Deferred sceneTransitionDeferred)
    {
        try
        {
            // Any mode other than CombatMap and Kingdom, City included, gets the city end trigger.
            if (nextMode == eGameMode.CombatMap)
            {
                m_SceneTransitionGO.GetComponent<Animator>().SetTrigger("EndTransitionMap");
            }
            else if (nextMode == eGameMode.Kingdom)
            {
                m_SceneTransitionGO.GetComponent<Animator>().SetTrigger("EndTransitionKingdom");
            }
            else
            {
                m_SceneTransitionGO.GetComponent<Animator>().SetTrigger("EndTransitionCity");
            }
        }
        catch (Exception ex)
        {
            sceneTransitionDeferred.Fail(ex);
            yield break;
        }

        // After the end animation has had its time, the overlay is hidden, the fade reversed and
        // input unblocked, undoing DoFadeCoroutine.
        yield return new WaitForSeconds(sceneTransitionReset);

        try
        {
            m_SceneTransitionGO.SetActive(false);
            gameObject.GetComponent<Animator>().SetBool("Fade", true);
            UIEventManager.Unblock(this);
        }
        catch (Exception ex)
        {
            sceneTransitionDeferred.Fail(ex);
            yield break;
        }

        sceneTransitionDeferred.Succeed();
    }
    #endregion
}
