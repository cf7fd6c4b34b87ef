/*
 * Event data that pairs a binding description with the binding created from it; the constructor
 * rejects a null binding through Guard.
 */
namespace Turbine.Unity.Bindings
{
    using Turbine.Bindings;

    using Guard = Turbine.Guard;

    public class BindingDescriptionAppliedEventArgs : BindingDescriptionEventArgs
    {
        public BindingBase Binding { get; }

        public BindingDescriptionAppliedEventArgs(BindingDescription bindingDescription, BindingBase binding)
            : base(bindingDescription)
        {
            Guard.Argument.IsNotNull(binding, "binding");
            Binding = binding;
        }
    }
}
