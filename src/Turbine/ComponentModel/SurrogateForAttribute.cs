/*
 * Class-only attribute recording one target type; the constructor rejects null, and the get-only
 * property cannot change after construction.
 */
using System;

namespace Turbine.ComponentModel
{
    [AttributeUsage(AttributeTargets.Class)]
    public class SurrogateForAttribute : Attribute
    {
        public Type TargetType
        {
            get;
        }

        public SurrogateForAttribute(Type targetType)
        {
            Guard.Argument.IsNotNull(targetType, nameof(targetType));

            TargetType = targetType;
        }
    }
}
