/*
 * Event data naming which property of a binding description changed; the name is stored as given,
 * with no null check.
 */
namespace Turbine.Unity.Bindings
{
    public class BindingDescriptionPropertyChangedEventArgs : BindingDescriptionEventArgs
    {
        public string PropertyName { get; }

        public BindingDescriptionPropertyChangedEventArgs(BindingDescription bindingDescription, string propertyName)
            : base(bindingDescription)
        {
            PropertyName = propertyName;
        }
    }
}
