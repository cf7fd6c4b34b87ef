/*
 * Runs scene changes one at a time: LoadSceneAsync records the requested SceneDescription as
 * PendingScene and starts a single coroutine if none is running. That coroutine loads the target's
 * dependencies in order, loads the Unity scene by name, makes it ActiveScene, then unloads the
 * previous scene's dependencies in reverse order. Newer requests only replace PendingScene; the
 * coroutine rereads it after each dependency load, after a failure and after each completed
 * change, and keeps looping until the scene it just handled is still the pending one.
 * SceneProgress carries whatever status object the current step exposes, and listeners follow each
 * stage through the five events.
 */
using System;
using System.Collections;
using System.Linq;
using Turbine.Logging;
using Turbine.Threading.Tasks;
using UnityEngine;
using ILogger = Turbine.Logging.ILogger;
using UnitySceneManager = UnityEngine.SceneManagement.SceneManager;

namespace Turbine.Game.Scenes
{
    public class SceneManager : ISceneManager
    {
        protected static ILogger Log = LogManager.GetLogger<SceneManager>();

        public SceneDescription ActiveScene { get; private set; }
        public SceneDescription PendingScene { get; private set; }
        /// <summary>
        /// A change is underway exactly while PendingScene is set; the coroutine clears it only
        /// when it exits, so this also tells LoadSceneAsync whether the coroutine is still running.
        /// </summary>
        public bool IsSceneChanging
        {
            get
            {
                return this.PendingScene != null;
            }
        }

        private object sceneProgress;
        public object SceneProgress
        {
            get
            {
                return this.sceneProgress;
            }
            // Compares by reference, so assigning the same status object again, or null over null,
            // raises no event, while each new SceneLoadProgress instance counts as a change.
            private set
            {
                if (this.sceneProgress == value)
                {
                    return;
                }

                this.sceneProgress = value;
                this.OnSceneProgressChanged(EventArgs.Empty);
            }
        }
        /// <summary>
        /// Raised whenever the coroutine swaps in a different status object: a dependency loader's
        /// Status, a SceneLoadProgress during the Unity load, or null between steps.
        /// </summary>
        public event EventHandler<EventArgs> SceneProgressChanged;
        protected virtual void OnSceneProgressChanged(EventArgs e)
        {
            this.SceneProgressChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Raised at the start of each attempt to reach a target, including a restart for a newer
        /// request, with the current ActiveScene and the target; the same args object is later
        /// passed to SceneChanged.
        /// </summary>
        public event EventHandler<SceneChangeEventArgs> SceneChanging;
        protected virtual void OnSceneChanging(SceneChangeEventArgs e)
        {
            this.SceneChanging?.Invoke(this, e);
        }

        /// <summary>
        /// Raised when a dependency's load throws or Unity returns no load operation; ActiveScene
        /// is still unchanged at that point.
        /// </summary>
        public event EventHandler<SceneChangeFailedEventArgs> SceneChangeFailed;
        protected virtual void OnSceneChangeFailed(SceneChangeFailedEventArgs e)
        {
            this.SceneChangeFailed?.Invoke(this, e);
        }

        public event EventHandler<SceneChangeEventArgs> SceneChanged;
        protected virtual void OnSceneChanged(SceneChangeEventArgs e)
        {
            this.SceneChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Raised after a successful change if any of the previous scene's dependencies threw while
        /// unloading.
        /// </summary>
        public event EventHandler<SceneUnloadFailedEventArgs> SceneUnloadFailed;
        protected virtual void OnSceneUnloadFailed(SceneUnloadFailedEventArgs e)
        {
            this.SceneUnloadFailed?.Invoke(this, e);
        }

        /// <summary>
        /// Requests a change and returns at once. Comparisons are by reference, because
        /// SceneDescription does not override equality, so two descriptions with the same name are
        /// separate requests.
        /// </summary>
        public void LoadSceneAsync(SceneDescription sceneDescription)
        {
            Guard.Argument.IsNotNull(sceneDescription, nameof(sceneDescription));

            // Asking for the active scene while nothing is pending does nothing; asking for it
            // during a change falls through and becomes the pending scene, which the coroutine
            // then treats as a cancel.
            if (this.ActiveScene == sceneDescription && !this.IsSceneChanging)
            {
                return;
            }

            Log.Trace("Request to load scene \"{0}\".", sceneDescription.SceneName);

            if (this.PendingScene == sceneDescription)
            {
                Log.Info("Request to load scene \"{0}\" that is already loading.", this.PendingScene.SceneName);
                return;
            }

            // Read before PendingScene is set, because setting it makes IsSceneChanging true. If a
            // change is already running, that coroutine picks up the new target on its own, so no
            // second coroutine is started.
            bool wasAlreadyChanging = this.IsSceneChanging;

            this.PendingScene = sceneDescription;

            if (!wasAlreadyChanging)
            {
                Log.Trace("Wait for scene load coroutine not running. Starting it now.");
                UnityTaskScheduler.StartCoroutine(this.WaitForSceneLoadCoroutine());
            }
        }

        /// <summary>
        /// Iterator driven by UnityTaskScheduler; each yield hands a value up to it. Each pass of
        /// the outer loop handles one target, reading PendingScene fresh so the most recent request
        /// wins.
        /// </summary>
        private IEnumerable WaitForSceneLoadCoroutine()
        {
            Log.Trace("WaitForSceneLoadCoroutine started.");

            while (true)
            {
                SceneDescription sceneDescription = this.PendingScene;
                bool shouldSkipSceneChange = false;

                // A request for the active scene made during a change cancels that change, so the
                // active scene is kept as it is rather than loaded again.
                if (sceneDescription == this.ActiveScene)
                {
                    this.PendingScene = null;
                    break;
                }

                SceneChangeEventArgs sceneChangeEventArgs = new SceneChangeEventArgs(this.ActiveScene, sceneDescription);

                // Listeners are notified before any dependency work starts.
                this.OnSceneChanging(sceneChangeEventArgs);

                // Dependencies is null when the description was created without a list; the Unity
                // load then begins right away.
                if (sceneDescription.Dependencies != null)
                {
                    int dependencyCount = sceneDescription.Dependencies.Count;
                    Log.Trace(
                        "Scene \"{0}\" has {1} dependenc{2}.",
                        sceneDescription.SceneName,
                        dependencyCount,
                        dependencyCount == 1 ? "y" : "ies");

                    SceneDependency failedDependency = null;
                    Exception failedException = null;

                    Exception[] unloadExceptions = null;

                    // Counts dependencies whose load was started, incremented before LoadAsync, so
                    // a dependency that fails is itself included in the unwind below.
                    int i = 0;
                    foreach (SceneDependency dependency in sceneDescription.Dependencies)
                    {
                        ++i;

                        SceneDependencyLoader loader;

                        try
                        {
                            loader = dependency.LoadAsync();
                        }
                        catch (Exception ex)
                        {
                            failedDependency = dependency;
                            failedException = ex;
                            break;
                        }

                        // Status may be null, as with SceneDependencyLoader.Empty; setting it
                        // replaces the previous dependency's status.
                        this.SceneProgress = loader.Status;

                        if (loader.Coroutine != null)
                        {
                            while (true)
                            {
                                // MoveNext sits in the try so exceptions thrown by the
                                // dependency's coroutine are caught, while yield return stays
                                // outside, because C# does not allow yield return inside a try
                                // block that has a catch clause.
                                try
                                {
                                    if (!loader.Coroutine.MoveNext())
                                    {
                                        break;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    failedDependency = dependency;
                                    failedException = ex;
                                    break;
                                }

                                // Passes each value the dependency yields up unchanged, so the
                                // dependency's coroutine runs as part of this one.
                                yield return loader.Coroutine.Current;
                            }
                        }

                        if (failedException != null)
                        {
                            break;
                        }

                        // Checked only after a dependency finishes, so a newer request never cuts
                        // a dependency off midway; if the target changed, the dependencies loaded
                        // so far are unwound instead of continuing.
                        shouldSkipSceneChange = sceneDescription != this.PendingScene;
                        if (shouldSkipSceneChange)
                        {
                            break;
                        }

                        // Iterator locals live as long as the iterator, so clearing this drops the
                        // reference to the finished coroutine.
                        loader = default(SceneDependencyLoader);
                    }

                    if (failedException != null || shouldSkipSceneChange)
                    {
                        if (shouldSkipSceneChange)
                        {
                            Log.Trace("Scene changed occured during scene dependency load. Scene \"{0}\" has {1} dependenc{2} to unload.",
                                sceneDescription.SceneName,
                                dependencyCount,
                                dependencyCount == 1 ? "y" : "ies");
                        }
                        else
                        {
                            Log.Error("An error occured while loading scene \"{0}\". Unwinding dependency loads.\n\n{1}", sceneDescription.SceneName, failedException);
                        }

                        // One slot per started dependency, indexed like Dependencies, with null
                        // where unloading succeeded. Example: with four dependencies where the
                        // third throws in LoadAsync, i is 3, the array has 3 slots, and indices 2,
                        // 1 and 0 are unloaded in that order, the failed one first.
                        unloadExceptions = new Exception[i];

                        for (int j = i - 1; j >= 0; --j)
                        {
                            SceneDependency dependency = sceneDescription.Dependencies[j];

                            SceneDependencyLoader loader;

                            try
                            {
                                // A throwing UnloadAsync is recorded and the loop still unloads
                                // the earlier dependencies, so one bad unload does not leave the
                                // rest loaded.
                                loader = dependency.UnloadAsync();
                            }
                            catch (Exception ex)
                            {
                                unloadExceptions[j] = ex;
                                continue;
                            }

                            this.SceneProgress = loader.Status;

                            if (loader.Coroutine != null)
                            {
                                while (true)
                                {
                                    try
                                    {
                                        if (!loader.Coroutine.MoveNext())
                                        {
                                            break;
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        unloadExceptions[j] = ex;
                                        break;
                                    }

                                    yield return loader.Coroutine.Current;
                                }
                            }

                            loader = default(SceneDependencyLoader);
                        }
                    }

                    // Cleared once dependency work ends, whether it completed or was unwound.
                    this.SceneProgress = null;

                    // The failure is reported with ActiveScene unchanged, since the Unity scene
                    // was never loaded.
                    if (failedException != null)
                    {
                        SceneChangeFailedEventArgs sceneChangeFailedEventArgs =
                            new SceneChangeFailedEventArgs(
                                this.ActiveScene,
                                sceneDescription,
                                failedDependency,
                                failedException,
                                unloadExceptions.ToList());

                        this.OnSceneChangeFailed(sceneChangeFailedEventArgs);

                        // If no newer request arrived during the load or unwind, the change is
                        // abandoned and the coroutine ends; otherwise the loop starts over with
                        // the newer PendingScene, which may be the active scene and then acts as a
                        // cancel.
                        if (sceneDescription == this.PendingScene)
                        {
                            Log.Error("Scene change failed from \"{0}\" to \"{1}\". Staying on current scene.", 
                                this.ActiveScene == null ? "(none)" : this.ActiveScene.SceneName,
                                this.PendingScene == null ? "(none)" : this.PendingScene.SceneName);
                            this.PendingScene = null;
                            break;
                        }
                        else
                        {
                            Log.Error("Scene change failed from \"{0}\" to \"{1}\". Proceeding to the next scene \"{2}\".",
                                this.ActiveScene == null ? "(none)" : this.ActiveScene.SceneName,
                                sceneDescription == null ? "(none)" : sceneDescription.SceneName,
                                this.PendingScene == null ? "(none)" : this.PendingScene.SceneName);
                            continue;
                        }
                    }

                    failedDependency = null;
                    failedException = null;
                    unloadExceptions = null;
                }

                // A newer request interrupted the dependency loads, and this target's dependencies
                // were unwound above, so the loop restarts with the new target without loading
                // this scene.
                if (shouldSkipSceneChange)
                {
                    continue;
                }

                AsyncOperation op = UnitySceneManager.LoadSceneAsync(sceneDescription.SceneName);
                // Unity returns null when it cannot start the load; this is reported as a failure
                // with no failed dependency and no unwind exceptions, followed by the same
                // pending-scene check as a dependency failure.
                if (op == null)
                {
                    SceneException innerException = new SceneException(sceneDescription, "Failed to load scene. LoadLevelAsync returned null.");

                    SceneChangeFailedEventArgs sceneChangeFailedEventArgs =
                        new SceneChangeFailedEventArgs(
                            this.ActiveScene,
                            sceneDescription,
                            null,
                            innerException,
                            null);

                    this.OnSceneChangeFailed(sceneChangeFailedEventArgs);

                    if (sceneDescription == this.PendingScene)
                    {
                        this.PendingScene = null;
                        break;
                    }
                    else
                    {
                        continue;
                    }
                }

                // With activation held back, Unity stops reporting progress at 0.9 once the scene
                // has loaded in the background, which is what the first wait loop watches for.
                op.allowSceneActivation = false;

                SceneLoadProgress progress = new SceneLoadProgress();
                this.SceneProgress = progress;

                // Both waits copy op.progress, which stays within 0 to 1 and so passes the range
                // check in SceneLoadProgress, then yield null to wait a frame.
                while (op.progress < 0.9F)
                {
                    progress.Progress = op.progress;
                    yield return null;
                }

                Log.Trace("Scene \"{0}\" has finished background loading.", sceneDescription.SceneName);

                // Only now is the scene allowed to activate; isDone turns true once activation
                // finishes.
                op.allowSceneActivation = true;

                while (!op.isDone)
                {
                    progress.Progress = op.progress;
                    yield return null;
                }

                // Set explicitly so IsCompletedChanged fires even if the last op.progress copied
                // was below 1.
                progress.Progress = 1.0F;

                this.SceneProgress = null;

                // ActiveScene switches only after the Unity scene is done, so SceneChanged
                // listeners find the new scene in place.
                SceneDescription previousScene = this.ActiveScene;
                this.ActiveScene = sceneDescription;

                Log.Info("Scene change completed from \"{0}\" to \"{1}\".",
                    previousScene == null ? "(none)" : previousScene.SceneName,
                    this.ActiveScene == null ? "(none)" : this.ActiveScene.SceneName);

                // Reuses the SceneChanging args, so both events carry the same previous and target
                // scenes.
                this.OnSceneChanged(sceneChangeEventArgs);

                // The previous scene's dependencies are unloaded after the new scene is active, in
                // reverse of their load order; a newer request arriving now is not looked at until
                // this finishes.
                if (previousScene != null && previousScene.Dependencies != null)
                {
                    int dependencyCount = previousScene.Dependencies.Count;
                    Log.Trace("Scene \"{0}\" has {1} dependenc{2} to unload.",
                        previousScene.SceneName,
                        dependencyCount,
                        dependencyCount == 1 ? "y" : "ies");

                    // Indexed like the previous scene's Dependencies. Example: with three
                    // dependencies where only index 1 throws, the array is null, ex, null, and
                    // SceneUnloadFailed receives it whole.
                    Exception[] unloadExceptions = new Exception[previousScene.Dependencies.Count];

                    for (int i = previousScene.Dependencies.Count - 1; i >= 0; --i)
                    {
                        SceneDependency dependency = previousScene.Dependencies[i];
                        SceneDependencyLoader loader;

                        try
                        {
                            loader = dependency.UnloadAsync();
                        }
                        catch (Exception ex)
                        {
                            unloadExceptions[i] = ex;
                            continue;
                        }

                        this.SceneProgress = loader.Status;

                        if (loader.Coroutine != null)
                        {
                            while (true)
                            {
                                try
                                {
                                    if (!loader.Coroutine.MoveNext())
                                    {
                                        break;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    unloadExceptions[i] = ex;
                                    break;
                                }

                                yield return loader.Coroutine.Current;
                            }
                        }

                        loader = default(SceneDependencyLoader);
                    }

                    // Reported only when at least one unload threw; the event carries the whole
                    // array, nulls included.
                    if (unloadExceptions.Any(e => e != null))
                    {
                        Log.Error("Scene \"{0}\" had exceptions during unload.",
                            previousScene == null ? "(none)" : previousScene.SceneName);

                        SceneUnloadFailedEventArgs sceneUnloadFailedEventArgs =
                            new SceneUnloadFailedEventArgs(previousScene, unloadExceptions);
                        this.OnSceneUnloadFailed(sceneUnloadFailedEventArgs);
                    }

                    this.SceneProgress = null;
                    unloadExceptions = null;
                }

                // A request made while this change ran leaves a different PendingScene; only if
                // none did does the coroutine stop here.
                if (sceneDescription == this.PendingScene)
                {
                    this.PendingScene = null;
                    break;
                }

                // A new scene change occurred. Start all over.
                sceneDescription = null;
                sceneChangeEventArgs = null;
                op = null;
                progress = null;
                previousScene = null;
            }

            Log.Trace("WaitForSceneLoadCoroutine exited.");
        }
    }
}
