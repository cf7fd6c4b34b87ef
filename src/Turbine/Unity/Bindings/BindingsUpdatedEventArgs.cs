/*
 * Carries the Unity update context that Bindings passes when raising BindingsUpdated; the
 * constructor rejects a null context through the argument guard.
 */
using System;
using static Turbine.Guard;
namespace Turbine.Unity.Bindings
{
    public class BindingsUpdatedEventArgs : EventArgs
    {
        public UnityUpdateBindingsContext UpdateBindingsContext { get; }

        public BindingsUpdatedEventArgs(UnityUpdateBindingsContext updateBindingsContext)
        {
            Argument.IsNotNull(updateBindingsContext, nameof(updateBindingsContext));

            UpdateBindingsContext = updateBindingsContext;
        }
    }
}
