/*
 * Wraps optional coroutine factories as a scene dependency. LoadAsync and UnloadAsync call the
 * matching factory and pass the resulting enumerator to a SceneDependencyLoader, or return
 * SceneDependencyLoader.Empty when no factory was given.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Turbine.Game.Scenes
{
   /// <summary>
   ///Represents a coroutine <see cref="SceneDependency"/>.
   /// </summary>
   public class CoroutineSceneDependency : SceneDependency
   {
      private Func<IEnumerator> loadCoroutine;
      private Func<IEnumerator> unloadCoroutine;

      public CoroutineSceneDependency(Func<IEnumerator> loadCoroutine, Func<IEnumerator> unloadCoroutine = null)
      {
         this.loadCoroutine = loadCoroutine;
         this.unloadCoroutine = unloadCoroutine;
      }

      public CoroutineSceneDependency(CoroutineSceneDependencyOptions options)
      {
         Guard.Argument.IsNotNull(options, nameof(options));

         // The delegates are copied here, so later changes to the options object do not reach this
         // dependency.
         loadCoroutine = options.Load;
         unloadCoroutine = options.Unload;
      }

      public override SceneDependencyLoader LoadAsync()
      {
         if (loadCoroutine == null)
         {
            return SceneDependencyLoader.Empty;
         }

         // The factory is called on every LoadAsync, so each load gets a fresh enumerator instead
         // of reusing one that has already run.
         return new SceneDependencyLoader(loadCoroutine());
      }

      public override SceneDependencyLoader UnloadAsync()
      {
         if (unloadCoroutine == null)
         {
            return SceneDependencyLoader.Empty;
         }

         return new SceneDependencyLoader(unloadCoroutine());
      }
   }
}
