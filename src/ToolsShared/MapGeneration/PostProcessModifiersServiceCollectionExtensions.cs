/*
 * Registers PostProcessModifiersService as a singleton, so each container has one registry and one
 * region-provider listener. A null collection fails the guard.
 */
namespace ToolsShared.MapGeneration
{
    using Turbine;
    using Turbine.DependencyInjection;

    public static class PostProcessModifiersServiceCollectionExtensions
    {
        public static IServiceCollection AddPostProcessModifiersService(this IServiceCollection serviceCollection)
        {
            Guard.Argument.IsNotNull(serviceCollection, "serviceCollection");
            serviceCollection.AddSingleton<PostProcessModifiersService>();
            return serviceCollection;
        }
    }
}
