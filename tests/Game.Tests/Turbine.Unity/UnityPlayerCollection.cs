using Xunit;

namespace Game.Tests.Turbine.Unity
{
    /// <summary>
    /// The Unity-side tests share the stand-in's one frame loop and the process-wide locators
    /// (GameBase.Instance, LogManager.Current, UnityEnvironment.Locator, NLog's configuration),
    /// so they run one at a time.
    /// </summary>
    [CollectionDefinition(Name)]
    public class UnityPlayerCollection
    {
        public const string Name = "Unity player";
    }
}
