/*
 * Marker attribute with no data, allowed on nearly every kind of code element. AllowMultiple keeps
 * its default, so it appears at most once per element.
 */
using System;

namespace Turbine.ComponentModel
{
    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class | AttributeTargets.Constructor | AttributeTargets.Delegate | AttributeTargets.Enum | AttributeTargets.Event | AttributeTargets.Field | AttributeTargets.GenericParameter | AttributeTargets.Interface | AttributeTargets.Method | AttributeTargets.Module | AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.ReturnValue | AttributeTargets.Struct)]
    public class ServiceAttribute : Attribute
    {
        public ServiceAttribute()
        {
        }
    }
}
