/*
 * Names a Unity scene and, optionally, the dependencies to load before it. Dependencies stays null
 * when none are given; otherwise it is a read-only wrapper over the caller's list, so later
 * changes to that list show through.
 */
using static Turbine.Guard;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Turbine.Game.Scenes
{
    public class SceneDescription
    {
        public string SceneName { get; }
        public IList<SceneDependency> Dependencies { get; }

        public SceneDescription(string sceneName, IList<SceneDependency> dependencies = null)
        {
            Argument.IsNotNullOrEmpty(sceneName, nameof(sceneName));

            this.SceneName = sceneName;

            if (dependencies != null)
            {
                this.Dependencies = new ReadOnlyCollection<SceneDependency>(dependencies);
            }
        }
    }
}
