/*
 * Clears a target's value on an object by writing Value.Undefined through the binding target.
 */
namespace Turbine.Bindings
{
    public static class IBindingTargetExtensions
    {
        public static void ClearValue(this IBindingTarget bindingTarget, object target)
        {
            Guard.Argument.IsNotNull(bindingTarget, nameof(bindingTarget));
            bindingTarget.SetValue(target, Value.Undefined);
        }
    }
}
