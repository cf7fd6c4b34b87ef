using System;

namespace Turbine.Game
{
   /// <summary>
   /// Used to indicate that a method is an instance method that should be called when an application is initialized.
   /// </summary>
   [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = false)]
   public class InitializationMethodAttribute : Attribute
   {
      ///<summary>
      /// Gets or sets the method invocation priority.
      /// </summary>
      /// <remarks>Lower values are invoked first.</remarks>
      public int Order { get; set; }

      ///<summary>
      /// Gets or sets a value indicating if the method should also be invoked when the application is run from an editor.
      /// </summary>
      public bool ExecuteInEditor { get; set; } = true;
   }
}
