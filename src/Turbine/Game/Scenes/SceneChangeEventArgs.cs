using System;

namespace Turbine.Game.Scenes
{
   /// <summary>
   /// Data for the scene change events.
   /// </summary>
   public class SceneChangeEventArgs : EventArgs
   {
      /// <summary>
      /// Gets the scene that was changed.
      /// </summary>
      public SceneDescription PreviousScene { get; }

      /// <summary>
      /// Gets the scene that is now active.
      /// </summary>
      public SceneDescription ActiveScene { get; }

      /// <summary>
      /// Creates a new instance of the <see cref="SceneChangeEventArgs"/> class.
      /// </summary>
      /// <param name="previousScene">The scene that was changed.</param>
      /// <param name="activeScene">The scene that is now active.</param>
      public SceneChangeEventArgs(SceneDescription previousScene, SceneDescription activeScene)
      {
         // Neither scene is null-checked, so a handler may receive null for either one, for
         // instance when no scene came before.
         PreviousScene = previousScene;
         ActiveScene = activeScene;
      }
   }
}
