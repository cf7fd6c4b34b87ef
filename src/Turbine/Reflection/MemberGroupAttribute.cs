/*
 * Abstract attribute carrying a group name and ordering priority for methods.
 */
using System;

namespace Turbine.Reflection
{
    public abstract class MemberGroupAttribute : Attribute
    {
        public string Group { get; set; }

        public int Priority { get; set; }
    }
}
