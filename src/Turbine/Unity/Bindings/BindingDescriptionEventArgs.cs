/*
 * Base event data carrying one binding description; the constructor rejects a null description,
 * and the other shown argument types add their own data.
 */
namespace Turbine.Unity.Bindings
{
    using System;

    using Guard = Turbine.Guard;

    public class BindingDescriptionEventArgs : EventArgs
    {
        public BindingDescription BindingDescription { get; }

        public BindingDescriptionEventArgs(BindingDescription bindingDescription)
        {
            Guard.Argument.IsNotNull(bindingDescription, "bindingDescription");
            this.BindingDescription = bindingDescription;
        }
    }
}
