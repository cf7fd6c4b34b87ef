/*
 * Helpers on IBindable: a target counts as bound when GetBinding returns a binding, and clearing
 * sets that target's binding to null.
 */
namespace Turbine.Bindings
{
    public static class IBindableExtensions
    {
        public static bool IsBound(this IBindable host, IBindingTarget target)
        {
            return host.GetBinding(target) != null;
        }

        public static void ClearBinding(this IBindable host, IBindingTarget target)
        {
            Guard.Argument.IsNotNull(host, nameof(host));
            host.SetBinding(target, null);
        }
    }
}
