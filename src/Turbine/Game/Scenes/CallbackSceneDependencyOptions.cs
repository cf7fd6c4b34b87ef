/*
 * Holds the load and unload actions that CallbackSceneDependency copies when it is constructed,
 * with each setter calling VerifyAccess before it writes.
 */
using System;
using Turbine.ComponentModel;

namespace Turbine.Game.Scenes
{
   /// <summary>
   /// Represents options used to configure creation of <see cref="CallbackSceneDependency"/> instances.
   /// </summary>
   public class CallbackSceneDependencyOptions : SealableObject
   {
      private Action load;
      private Action unload;

      public Action Load
      {
         get { return load; }
         set
         {
            // The access check runs before the assignment, so the field is only written after the
            // check returns.
            VerifyAccess();

            load = value;
         }
      }

      public Action Unload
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
