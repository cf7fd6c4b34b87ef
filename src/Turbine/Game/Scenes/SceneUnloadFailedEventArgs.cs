/*
 * Event data for a scene whose dependencies threw while being unloaded after a change away from
 * it. The scene is required, and a null list becomes empty; SceneManager passes one slot per
 * dependency, null where unloading succeeded.
 */
using static Turbine.Guard;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Turbine.Collections;

namespace Turbine.Game.Scenes
{
    public class SceneUnloadFailedEventArgs : EventArgs
    {
        public SceneDescription SceneDescription { get; }

        public IList<Exception> UnloadExceptions { get; }

        public SceneUnloadFailedEventArgs(
            SceneDescription sceneDescription,
            IList<Exception> unloadExceptions)
        {
            Argument.IsNotNull(sceneDescription, nameof(sceneDescription));

            this.SceneDescription = sceneDescription;
            this.UnloadExceptions = new ReadOnlyCollection<Exception>(unloadExceptions ?? ListUtils<Exception>.Empty);
        }
    }
}
