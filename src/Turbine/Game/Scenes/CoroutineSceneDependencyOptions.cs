/*
 * Mutable holder for the load and unload coroutine factories passed to CoroutineSceneDependency.
 * Both setters call VerifyAccess before writing, and either factory may stay null, which the
 * dependency turns into an empty loader.
 */
using System;
using System.Collections;
using Turbine.ComponentModel;

namespace Turbine.Game.Scenes
{
   /// <summary>
   /// Represents options used to configure creation of <see cref="CoroutineSceneDependency"/> instances.
   /// </summary>
   public class CoroutineSceneDependencyOptions : SealableObject
   {
      private Func<IEnumerator> load;
      private Func<IEnumerator> unload;

      public Func<IEnumerator> Load
      {
         get { return load; }
         set
         {
            VerifyAccess();

            load = value;
         }
      }

      public Func<IEnumerator> Unload
      {
         get { return unload; }
         set
         {
            VerifyAccess();

            unload = value;
         }
      }
   }
}
