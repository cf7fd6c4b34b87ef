/*
 * Switches the client between game modes, each backed by a fixed list of Unity scenes loaded
 * additively. A transition raises the start event and claims UnderwayTransition so that no other
 * transition can overlap. It loads the mode's scenes and records each AsyncOperation in
 * sceneAsyncLoadOperations. It then sets CurrentMode, allows activation of those operations, waits
 * for them, makes the primary scene active and queues the completion event on the Unity task
 * scheduler. Load and transition promises go through per-mode PromiseCache instances. Scene
 * unloads reported by Unity remove the recorded operation, so the next load of that scene starts
 * afresh.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Turbine;
using Turbine.ComponentModel;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Deferrable.Collections;
using Turbine.Threading.Tasks;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using Turbine.Assets.Diagnostics;
using Turbine.Diagnostics;

namespace GameClient
{
    /// <summary>
    /// Describes one game mode: SceneList holds every scene to load, in load order, and
    /// PrimaryScene is the one made active afterwards.
    /// </summary>
    public class GameModeConfiguration
    {
        public List<string> SceneList { get; set; }
        public string PrimaryScene { get; private set; }

        public GameModeConfiguration(string primaryScene)
        {
            this.SceneList = new List<string>();
            this.PrimaryScene = primaryScene;
        }
    }

    [Service]
    public class GameModeManager : NotificationObject, IDisposable
    {
        private Turbine.Logging.ILogger Log;

        /// <summary>
        /// Set true by InvokeOnCurtainRaised and never cleared in this class.
        /// </summary>
        public bool HasCurtainBeenRaised;
        public Action OnCurtainRaised;


        private eGameMode currentMode;


        /// <summary>
        /// Used only when copying the completion event's handlers before they are invoked.
        /// </summary>
        private object transitionCompleteLock = new object();

        /// <summary>
        /// Filled once by the constructor; LoadGameModeScenesCoroutine indexes it directly, so a
        /// mode must be registered here before its scenes can load.
        /// </summary>
        private Dictionary<eGameMode, GameModeConfiguration> gameModeConfigurations =
            new Dictionary<eGameMode, GameModeConfiguration>();

        /// <summary>
        /// Maps a scene name to its most recent additive load operation; written when a load
        /// starts, read by IsSceneLoaded and by the activation step, and removed when Unity unloads
        /// the scene.
        /// </summary>
        private Dictionary<string, AsyncOperation> sceneAsyncLoadOperations =
            new Dictionary<string, AsyncOperation>();

        public event EventHandler<GameModeTransitionEventArgs> GameModeTransitionStart; 
        public event EventHandler<GameModeTransitionEventArgs> GameModeTransitionComplete;

        /// <summary>
        /// Assigned by the constructor and set to null by Dispose, so it refers to the most
        /// recently constructed manager.
        /// </summary>
        public static GameModeManager Current { get; set; }

        public eGameMode CurrentMode
        {
            get { return this.currentMode; }
            private set { this.SetProperty(ref this.currentMode, value); }
        }

        /// <summary>
        /// Mode that was active before the latest transition; Invalid until the first transition
        /// changes CurrentMode.
        /// </summary>
        public eGameMode LastMode { get; private set; }

        /// <summary>
        /// Target of the transition in progress, or Invalid when none is; the guard in
        /// TransitionToGameModeDeferred refuses a new transition while it is set.
        /// </summary>
        private eGameMode UnderwayTransition { get; set; }

        /// <summary>
        /// Load requests and transition requests are both keyed by game mode in these caches.
        /// </summary>
        private PromiseCache<eGameMode> LoadPromiseCache = new PromiseCache<eGameMode>();
        private PromiseCache<eGameMode> TransitionPromiseCache = new PromiseCache<eGameMode>();

        public GameModeManager()
        {
            this.Log = Turbine.Logging.LogManager.GetLogger<GameModeManager>();

            GameModeManager.Current = this;
            
            // Keeps sceneAsyncLoadOperations in step with Unity, so unloaded scenes no longer
            // count as loaded.
            SceneManager.sceneUnloaded += OnSceneUnloaded;

            // Starts in Loading with no previous mode and no transition underway.
            this.CurrentMode = eGameMode.Loading;
            this.LastMode = eGameMode.Invalid;
            this.UnderwayTransition = eGameMode.Invalid;

            GameModeConfiguration disconnectedConfig = new GameModeConfiguration("Disconnected");
            disconnectedConfig.SceneList.Add("Disconnected");
            this.gameModeConfigurations.Add(eGameMode.Disconnected, disconnectedConfig);

            GameModeConfiguration loadingConfig = new GameModeConfiguration("Loading");
            loadingConfig.SceneList.Add("Loading");
            this.gameModeConfigurations.Add(eGameMode.Loading, loadingConfig);

            // City loads UiOverlay first and City_Environment second, and City_Environment becomes
            // the active scene.
            GameModeConfiguration gameConfig = new GameModeConfiguration("City_Environment");
            gameConfig.SceneList.Add("UiOverlay");
            gameConfig.SceneList.Add("City_Environment");
            this.gameModeConfigurations.Add(eGameMode.City, gameConfig);

            GameModeConfiguration combatConfig = new GameModeConfiguration("CombatMap");
            combatConfig.SceneList.Add("CombatMap");
            this.gameModeConfigurations.Add(eGameMode.CombatMap, combatConfig);

            GameModeConfiguration startConfig = new GameModeConfiguration("Start");
            startConfig.SceneList.Add("Start");
            this.gameModeConfigurations.Add(eGameMode.Start, startConfig);

            GameModeConfiguration combatEditorConfig = new GameModeConfiguration("CombatMapEditor");
            combatEditorConfig.SceneList.Add("CombatMapEditor");
            this.gameModeConfigurations.Add(eGameMode.CombatMapEditor, combatEditorConfig);

            GameModeConfiguration worldMapConfig = new GameModeConfiguration("KingdomMap");
            worldMapConfig.SceneList.Add("KingdomMap");
            this.gameModeConfigurations.Add(eGameMode.Kingdom, worldMapConfig);
            
            GameModeConfiguration ftueConfig = new GameModeConfiguration("FTUE");
            ftueConfig.SceneList.Add("FTUE");
            this.gameModeConfigurations.Add(eGameMode.FTUE, ftueConfig);
        }

        /// <summary>
        /// Called before CurrentMode changes, so the event reports the mode being left.
        /// </summary>
        private void OnGameModeTransitionStart()
        {
            if( this.GameModeTransitionStart != null )
            {
                this.GameModeTransitionStart(this, new GameModeTransitionEventArgs(this.CurrentMode));
            }
        }

        /// <summary>
        /// Sends an analytics event and then calls each completion handler; failures in either are
        /// logged and not passed on, and handlers receive the new CurrentMode.
        /// </summary>
        private void OnGameModeTransitionComplete()
        {
            try
            {
                AnalyticEventUtils.EnterGameMode(this.CurrentMode.ToString()); 
            } 
            catch(Exception e)
            {
                Log.Error("Failed to send EnterGameMode analytic event due to exception\n{0}", e);
            }

            EventHandler<GameModeTransitionEventArgs> transitionCompleteHandlers;
            // The handlers are invoked from this copy, outside the lock.
            lock(this.transitionCompleteLock)
            {
                transitionCompleteHandlers = this.GameModeTransitionComplete;
            }

            if(transitionCompleteHandlers != null)
            {
                var args = new GameModeTransitionEventArgs(this.CurrentMode);
                // Each handler runs on its own, so one that throws is logged and the rest still
                // run.
                foreach(EventHandler<GameModeTransitionEventArgs> gameModeTransitionCompleteHandler in transitionCompleteHandlers.GetInvocationList())
                {
                    try
                    {
                        gameModeTransitionCompleteHandler(this, args);
                    }
                    catch(Exception e)
                    {
                        Log.Error("Error in game mode transition complete handler {0}", e);
                    }
                }
            }
        }

        public void Dispose()
        {
            GameModeManager.Current = null;
        }

        /// <summary>
        /// Dropping the record makes IsSceneLoaded return false for this scene, so a later load
        /// starts a new operation.
        /// </summary>
        private void OnSceneUnloaded(Scene scene)
        {
            if(this.sceneAsyncLoadOperations != null)
            {
                this.sceneAsyncLoadOperations.Remove(scene.name);
            }
        }

        /// <summary>
        /// Loads the pre-bootstrap scene. Usually this is loaded during project setup prior to project bootstrapping.
        /// It does things like kick off a seperate thread to verify needed native libraries. It should always finish
        /// as quickly as possible to not delay application startup.
        /// 
        /// Note: this can be called from outside the game mode context
        /// </summary>
        public static void LoadPreBootstrapScene()
        {
            Turbine.Logging.ILogger logger = Turbine.Logging.LogManager.GetLogger<GameModeManager>();
            logger.Info("PreBootstrapping");
            // Uses the single-scene overload, which replaces every scene currently loaded.
            SceneManager.LoadScene("PreBootstrap");
        }

        public IPromise LoadGameModeScenesDeferred(eGameMode gameMode)
        {
            // The factory starts the load coroutine on the Unity task scheduler and returns the
            // promise of a Deferred that the coroutine settles.
            return LoadPromiseCache.Get
            (
                gameMode, 
                () => 
                {
                    var deferred = new Deferred();
                    UnityTaskScheduler.StartCoroutine(LoadGameModeScenesCoroutine(deferred, gameMode));
                    return deferred.Promise;
                },
                true
            );
        }

        /// <summary>
        /// Loads the mode's scenes one after another, each only after the previous one reached 0.9
        /// progress, and fails the deferred for an empty list, a null operation or a throw from
        /// LoadSceneAsync.
        /// </summary>
        private IEnumerable LoadGameModeScenesCoroutine(Deferred deferred, eGameMode gameMode)
        {
            GameModeConfiguration gameModeConfig = this.gameModeConfigurations[gameMode];
            if (gameModeConfig.SceneList.Count == 0)
            {
                deferred.Fail(new Exception("No available scenes to load!"));
                yield break;
            }

            var profiler = Turbine.ServiceProvider.Current.GetService<IProfiler>();

            foreach (string sceneName in gameModeConfig.SceneList)
            {
                // A scene with a recorded operation at 0.9 or more is skipped; for City, if
                // UiOverlay is recorded at 0.9, only City_Environment is loaded.
                if (this.IsSceneLoaded(sceneName))
                {
                    continue;
                }

                var loadSceneProfileRegionID = ProfileRegionId.Create<GameModeManager>(string.Format("LoadScene.{0}", sceneName));
                using (profiler.Capture(loadSceneProfileRegionID))
                {
                    AsyncOperation asyncLoadOperation = null;
                    try
                    {
                        Log.Trace("Loading {0} scene asynchronously.", sceneName);
                        // Additive loading keeps every already loaded scene in place.
                        asyncLoadOperation = SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Additive);
                        if (asyncLoadOperation == null)
                        {
                            deferred.Fail(new InvalidOperationException(string.Format("Could not create async load operation for scene: {0}", sceneName)));
                            yield break;
                        }

                        // Recorded before waiting so the activation step can find it; a later load
                        // of the same name replaces the entry.
                        sceneAsyncLoadOperations[sceneName] = asyncLoadOperation;
                    }
                    catch (Exception e)
                    {
                        deferred.Fail(e);
                        yield break;
                    }

                    // Polls once per frame until progress reaches 0.9, the same threshold
                    // IsSceneLoaded uses; completion of the operation is waited for later, in
                    // ActivateSceneAfterOperationsComplete.
                    while (asyncLoadOperation.progress < 0.9f)
                    {
                        Log.Trace("Progress: {0} {1}", sceneName, asyncLoadOperation.progress);

                        yield return null;
                    }
                }
            }

            // Reached only when every scene in the list was loaded or skipped.
            deferred.Succeed();
        }

        /// <summary>
        /// Chains three stages on one promise: checks and scene loading, then switching modes and
        /// activating scenes, and a Catch that releases UnderwayTransition when any stage fails.
        /// </summary>
        public IPromise TransitionToGameModeDeferred(eGameMode gameMode)
        {
            return TransitionPromiseCache.Get
            (
                gameMode,
                () =>
                {
                    GameModeConfiguration gameModeConfig = null;
                    
                    // Runs before the checks inside StartWaitFor, so listeners see a start event
                    // even for a transition that a guard then rejects.
                    OnGameModeTransitionStart();

                    return Deferred.StartWaitFor(() =>
                    {
                        // UnderwayTransition is checked and then claimed for this mode before the
                        // configuration is looked up.
                        Guard.State.IsTrue(
                            this.UnderwayTransition == eGameMode.Invalid,
                            "Attempting to transition to game mode [{0}] but we're already transitioning to [{1}]",
                            gameMode,
                            UnderwayTransition);
                        UnderwayTransition = gameMode;
                        Guard.State.IsNotNull(this.gameModeConfigurations, "No game modes available.");

                        // Fills the captured gameModeConfig that the next stage reads.
                        Guard.State.IsTrue(this.gameModeConfigurations.TryGetValue(gameMode, out gameModeConfig),
                            "No config found for game mode {0}", gameMode);
                        Guard.State.IsTrue(gameModeConfig.SceneList != null && gameModeConfig.SceneList.Count > 0, "No available scenes to load.");

                        // The next stage runs only after this load promise succeeds.
                        return this.LoadGameModeScenesDeferred(gameMode);
                    }).ThenWaitFor(() =>
                    {
                        // CurrentMode switches only after loading and before activation, so the
                        // completion event later reports the new mode.
                        LastMode = CurrentMode;
                        CurrentMode = gameMode;
                        UnderwayTransition = gameMode;

                        var profiler = Turbine.ServiceProvider.Current.GetService<IProfiler>();

                        IList<AsyncOperation> operations = new List<AsyncOperation>();

                        var setSceneActivationFlagsRegionID = ProfileRegionId.Create<GameModeManager>(string.Format("SetSceneActivationFlag.{0}", gameModeConfig.PrimaryScene));
                        using (profiler.Capture(setSceneActivationFlagsRegionID))
                        {
                            AsyncOperation operation = null;
                            // IsSceneLoaded only skips scenes that already have a record, so each
                            // scene here should have one; a missing record throws, which fails the
                            // chain into the Catch below.
                            foreach (string sceneName in gameModeConfig.SceneList)
                            {
                                if (sceneAsyncLoadOperations.TryGetValue(sceneName, out operation))
                                {
                                    // Allows Unity to activate the scene; the operation is then
                                    // collected so the next step can wait on it.
                                    operation.allowSceneActivation = true;

                                    operations.Add(operation);
                                }
                                else
                                {
                                    throw new InvalidOperationException(string.Format("Could not set allowSceneActivation flag for the {0} scene within the {1} game mode.", sceneName, gameMode));
                                }
                            }
                        }

                        // Once the scenes are activated and the primary scene is set active, the
                        // claim is released and the completion event is queued on the Unity task
                        // scheduler rather than raised inline.
                        return ActivateSceneDeferred(gameModeConfig, operations).Then(() =>
                        {
                            UnderwayTransition = eGameMode.Invalid;

                            var onGameModeTransitionComplete = ProfileRegionId.Create<GameModeManager>("OnGameModeTransitionComplete");
                            using(profiler.Capture(onGameModeTransitionComplete))
                            {
                                IUnityTaskScheduler unityTaskScheduler = ServiceProvider.Current.GetService<IUnityTaskScheduler>();
                                unityTaskScheduler.QueueTask(this.OnGameModeTransitionComplete);
                            }
                        });
                    }).Catch((exception) =>
                    {
                        // Releases the claim only if this transition holds it, so a transition
                        // rejected because another mode is underway leaves that other claim in
                        // place.
                        if (UnderwayTransition == gameMode)
                        {
                            UnderwayTransition = eGameMode.Invalid;
                        }

                        // Rethrown so the returned promise still reports the failure.
                        throw exception;
                    });
                },
                true
            );
        }

        /// <summary>
        /// Runs ActivateSceneAfterOperationsComplete as a coroutine and returns the promise it
        /// settles.
        /// </summary>
        private IPromise ActivateSceneDeferred(GameModeConfiguration gameModeConfig, IEnumerable<AsyncOperation> operations)
        {
            var deferred = new Deferred();
            UnityTaskScheduler.StartCoroutine(ActivateSceneAfterOperationsComplete(deferred, gameModeConfig, operations));
            return deferred.Promise;
        }

        /// <summary>
        /// Yields each operation in turn, so the coroutine resumes only after Unity reports it
        /// done, then names the primary scene as the asset tracker's active group and makes it the
        /// active scene.
        /// </summary>
        public IEnumerator ActivateSceneAfterOperationsComplete(Deferred deferred, GameModeConfiguration gameModeConfig, IEnumerable<AsyncOperation> operations)
        {
            var profiler = Turbine.ServiceProvider.Current.GetService<IProfiler>();

            IDisposable waitForOperationsRegionCapture = profiler.Capture(ProfileRegionId.Create<GameModeManager>(string.Format("SetActiveScene.{0}.WaitForOperations", gameModeConfig.PrimaryScene)));

            foreach (AsyncOperation operation in operations)
            {
                yield return operation;
            }

            // Ends the wait profiling region once every operation has completed.
            waitForOperationsRegionCapture.Dispose();

            try
            {
                var assetLoadingTracker = Turbine.ServiceProvider.Current.GetService<IAssetLoadingTracker>();
                assetLoadingTracker.ActiveGroupName = gameModeConfig.PrimaryScene;

                var setActiveSceneRegionID = ProfileRegionId.Create<GameModeManager>(string.Format("SetActiveScene.{0}.SetActiveScene", gameModeConfig.PrimaryScene));
                using (profiler.Capture(setActiveSceneRegionID))
                {
                    Scene scene = SceneManager.GetSceneByName(gameModeConfig.PrimaryScene);
                    Log.Info("Setting {0} to be the active scene.", gameModeConfig.PrimaryScene);
                    bool success = SceneManager.SetActiveScene(scene);
                    // A refusal from SetActiveScene is only logged; the transition still goes on.
                    if(!success)
                    {
                        Log.Warn(string.Format("Could not set {0} as the active scene because it is not yet loaded.", gameModeConfig.PrimaryScene));
                    }
                }
            }
            catch (Exception e)
            {
                deferred.Fail(e);
            }

            deferred.Succeed();
        }

        /// <summary>
        /// Runs UnloadSceneCoroutine and returns the promise it settles.
        /// </summary>
        public IPromise UnloadSceneDeferred(string sceneName)
        {
            var deferred = new Deferred();
            UnityTaskScheduler.StartCoroutine(this.UnloadSceneCoroutine(deferred, sceneName));
            return deferred.Promise;
        }

        /// <summary>
        /// Unloads only the mode's PrimaryScene, so for City UiOverlay stays loaded; an
        /// unregistered mode logs a warning and returns an already successful promise.
        /// </summary>
        public IPromise UnloadGameModeActiveSceneDeferred(eGameMode gameMode)
        {
            GameModeConfiguration config = null;
            if (gameModeConfigurations.TryGetValue(gameMode, out config))
            {
                return UnloadSceneDeferred(config.PrimaryScene);
            }

            Log.Warn("Failed to unload active scene for game mode: {0}.", gameMode);
            return Promise.FromSuccess();
        }

        /// <summary>
        /// Each frame it succeeds if the scene is not loaded; otherwise it asks for an unload and
        /// retries the next frame until UnloadScene reports the request was accepted, then succeeds
        /// without waiting for the unload to finish.
        /// </summary>
        private IEnumerable UnloadSceneCoroutine(Deferred deferred, string sceneName)
        {
            bool hasSceneUnloaded = false;
            while (!hasSceneUnloaded)
            {
                Scene sceneToUnload = SceneManager.GetSceneByName(sceneName);
                // A name that matches no open scene also lands here, since GetSceneByName then
                // returns a scene that is not loaded.
                if (sceneToUnload.isLoaded != true)
                {
                    deferred.Succeed();
                    yield break;
                }

                hasSceneUnloaded = this.UnloadScene(sceneName);

                yield return null;
            }

            deferred.Succeed();
        }

        /// <summary>
        /// Returns true when UnloadSceneAsync hands back an operation; a null result or an
        /// exception gives false, and the scene status is logged before and after.
        /// </summary>
        private bool UnloadScene(string sceneName)
        {
            LogSceneStatus();
            Log.Trace("Unloading {0} scene.", sceneName);
            bool success = false;
            try
            {
                success = !(null == SceneManager.UnloadSceneAsync(sceneName));

                if (!success) { Log.Trace("Unable to unload {0} scene.", sceneName); }
            }
            catch (Exception e)
            {
                Log.Warn("Unable to unload {0} scene: {1}", sceneName, e);
                success = false;
            }
            LogSceneStatus();

            return success;
        }

        public  void LogSceneStatus()
        {
            // Returns early unless trace logging is on, so the scene walk is skipped otherwise.
            if (!this.Log.IsTraceEnabled())
            {
                return;
            }
            
            StringBuilder output = new StringBuilder();
            Scene activeScene = SceneManager.GetActiveScene();
            output.Append(string.Format("Scene Status: ( Active Scene: {0} )\n", activeScene.name));
            for (int i = 0, length = SceneManager.sceneCount; i < length; ++i)
            {
                Scene scene = SceneManager.GetSceneAt(i);
                output.Append(string.Format("Scene: {0}\tIsLoaded: {1}\n", scene.name, scene.isLoaded));
            }

            Log.Trace(output.ToString());
        }
        #region SCENE QUERYING

        /// <summary>
        /// Sets the flag before calling the callback, so the callback already sees
        /// HasCurtainBeenRaised as true.
        /// </summary>
        public void InvokeOnCurtainRaised()
        {
            this.HasCurtainBeenRaised = true;
            if(this.OnCurtainRaised != null)
            {
                this.OnCurtainRaised();
            }
        }
        /// <summary>
        /// Checks whether or not the specified scene is loaded.
        /// This is an extension of Unity's SceneManager.GetSceneByName, which perpetually says  that a scene is not 
        /// loaded if it is loaded asynchronously and then immediately requested (before it receives the activation flag).
        /// </summary>
        private bool IsSceneLoaded(string sceneName)
        {
            AsyncOperation operation = null;
            if (!sceneAsyncLoadOperations.TryGetValue(sceneName, out operation))
            {
                return false;
            }

            // 0.9 matches the load coroutine's wait, so a scene counts as loaded once it reaches
            // that point, even before activation.
            if (operation.progress < 0.9f)
            {
                return false;
            }

            return true;
        }

        #endregion
    }
}
