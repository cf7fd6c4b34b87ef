namespace Turbine.Game.Scenes
{
   /// <summary>
   /// Extension methods for the <see cref="ISceneManager"/> interface.
   /// </summary>
   public static class ISceneManagerExtensions
   {
      #region Public Methods

      /// <summary>
      /// Asynchronously loads the given scene.
      /// </summary>
      /// <param name="sceneName">The name of the scene to load.</param>
      public static void LoadSceneAsync(this ISceneManager sceneManager, string sceneName)
      {
         // A null scene name is not checked here; it is passed on to SceneDescription.
         Guard.Argument.IsNotNull(sceneManager, nameof(sceneManager));

         // The second argument is null, so the scene is described by its name alone.
         sceneManager.LoadSceneAsync(new SceneDescription(sceneName, null));
      }

      #endregion
   }
}
