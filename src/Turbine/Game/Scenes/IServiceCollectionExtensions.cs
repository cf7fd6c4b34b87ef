/*
 * Registers SceneManager as the singleton ISceneManager in a service collection and returns that
 * same collection, so registrations can be chained.
 */
using Turbine.DependencyInjection;

namespace Turbine.Game.Scenes
{
   /// <summary>
   /// Extension methods for the <see cref="IServiceCollection"/> interface.
   /// </summary>
   public static class IServiceCollectionExtensions
   {
      public static IServiceCollection AddSceneManager(this IServiceCollection serviceCollection)
      {
         Guard.Argument.IsNotNull(serviceCollection, nameof(serviceCollection));

         serviceCollection.AddSingleton<ISceneManager, SceneManager>();

         return serviceCollection;
      }
   }
}
