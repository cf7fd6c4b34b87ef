/*
 * Base for work a scene needs around its load; by default both loading and unloading do nothing
 * and return SceneDependencyLoader.Empty.
 */
namespace Turbine.Game.Scenes
{
    public abstract class SceneDependency
    {
        public virtual SceneDependencyLoader LoadAsync()
        {
            return SceneDependencyLoader.Empty;
        }

        public virtual SceneDependencyLoader UnloadAsync()
        {
            return SceneDependencyLoader.Empty;
        }
    }
}
