/*
 * Event data for a failed scene change: the scene that stayed active, the target, the dependency
 * that failed (null when the failure was not in a dependency), the required load exception, and
 * exceptions raised while unloading dependencies already loaded. A null unwind list becomes an
 * empty one, and the list is exposed read-only.
 */
using static Turbine.Guard;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Turbine.Collections;

namespace Turbine.Game.Scenes
{
    public class SceneChangeFailedEventArgs : EventArgs
    {
        public SceneDescription FailedScene { get; }
        public SceneDescription ActiveScene { get; }
        public SceneDependency FailedDependency { get; }
        public Exception LoadException { get; }

        public IList<Exception> UnwindExceptions { get; }

        public SceneChangeFailedEventArgs(
            SceneDescription activeScene,
            SceneDescription failedScene,
            SceneDependency failedDependency,
            Exception loadException,
            IList<Exception> unwindExceptions)
        {
            Argument.IsNotNull(loadException, nameof(loadException));

            this.ActiveScene = activeScene;
            this.FailedScene = failedScene;
            this.FailedDependency = failedDependency;
            this.LoadException = loadException;
            this.UnwindExceptions = new ReadOnlyCollection<Exception>(unwindExceptions ?? ListUtils<Exception>.Empty);
        }
    }
}
