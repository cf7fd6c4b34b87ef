/*
 * Contract for a scene manager: LoadSceneAsync requests a change, and callers follow it through
 * the active and pending scenes, a progress object, and events for start, progress, success,
 * failure and unload failures.
 */
using System;

namespace Turbine.Game.Scenes
{
    public interface ISceneManager
    {
        SceneDescription ActiveScene { get; }

        bool IsSceneChanging { get; }
        SceneDescription PendingScene { get; }
        object SceneProgress { get; }

        event EventHandler<SceneChangeEventArgs> SceneChanged;
        event EventHandler<SceneChangeFailedEventArgs> SceneChangeFailed;
        event EventHandler<SceneChangeEventArgs> SceneChanging;
        event EventHandler<EventArgs> SceneProgressChanged;
        event EventHandler<SceneUnloadFailedEventArgs> SceneUnloadFailed;

        void LoadSceneAsync(SceneDescription sceneDescription);
    }
}
