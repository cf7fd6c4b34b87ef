/*
 * Declares an empty event-argument type that adds nothing to EventArgs.
 */
using System;

namespace Turbine.Bindings.Diagnostics
{
    public class SetTargetExceptionEventArgs : EventArgs
    {

    }
}
