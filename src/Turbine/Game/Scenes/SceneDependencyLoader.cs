/*
 * Pairs a dependency's load or unload coroutine with an optional status object for progress
 * display. The default value, Empty, has no coroutine, and SceneManager then simply moves on.
 */
using static Turbine.Guard;
using System.Collections;

namespace Turbine.Game.Scenes
{
    public struct SceneDependencyLoader
    {
        public static readonly SceneDependencyLoader Empty;

        public IEnumerator Coroutine { get; }
        public object Status { get; }

        public SceneDependencyLoader(IEnumerator coroutine, object status = null)
            : this()
        {
            Argument.IsNotNull(coroutine, nameof(coroutine));

            this.Coroutine = coroutine;
            this.Status = status;
        }
    }
}
