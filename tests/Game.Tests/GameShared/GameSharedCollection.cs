using Xunit;

namespace Game.Tests.GameShared
{
    /// <summary>
    /// The game-rules tests set process-wide locators (DataIDService.Current, the static data
    /// provider, the service provider), so they run one at a time and apart from other tests.
    /// </summary>
    [CollectionDefinition(Name, DisableParallelization = true)]
    public class GameSharedCollection
    {
        public const string Name = "GameShared statics";
    }
}
