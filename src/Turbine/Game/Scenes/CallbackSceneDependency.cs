using System;

namespace Turbine.Game.Scenes
{
   /// <summary>
   /// Represents a callback <see cref="SceneDependency"/>.
   /// <para>This dependency will invoke callback actions adding and clearing dependencies to a scene.</para>
   /// </summary>
   public class CallbackSceneDependency : SceneDependency
   {
      private Action loadAction;
      private Action unloadAction;

      /// <summary>
      /// Both actions are optional; a null action turns that step into a no-op.
      /// </summary>
      public CallbackSceneDependency(Action loadAction, Action unloadAction = null)
      {
         this.loadAction = loadAction;
         this.unloadAction = unloadAction;
      }

      public CallbackSceneDependency(CallbackSceneDependencyOptions options)
      {
         Guard.Argument.IsNotNull(options, nameof(options));

         loadAction = options.Load;
         unloadAction = options.Unload;
      }

      /// <summary>
      /// The callback runs synchronously, so the returned loader is already complete.
      /// </summary>
      public override SceneDependencyLoader LoadAsync()
      {
         loadAction?.Invoke();

         return SceneDependencyLoader.Empty;
      }

      public override SceneDependencyLoader UnloadAsync()
      {
         unloadAction?.Invoke();

         return SceneDependencyLoader.Empty;
      }
   }
}
