/*
 * Defines sentinel values that flow through bindings: DoNothing cancels a write or a target
 * update, and Undefined marks a missing value.
 */
namespace Turbine.Bindings
{
    public class BindingValue
    {
        private struct DoNothingObject
        {
            public override string ToString()
            {
                return "(Do Nothing)";
            }
        }

        /// <summary>
        /// Boxed once and compared with `!=` on object, which is reference comparison, so only this
        /// exact instance counts as DoNothing.
        /// </summary>
        public static readonly object DoNothing = default(DoNothingObject);
        public static readonly object Undefined = Value.Undefined;
    }
}
