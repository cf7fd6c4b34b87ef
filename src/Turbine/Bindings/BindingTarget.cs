/*
 * A target placeholder that always reads Undefined and ignores every write.
 */
namespace Turbine.Bindings
{
    public class BindingTarget
    {
        public object GetValue(object source)
        {
            return BindingValue.Undefined;
        }

        public void SetValue(object source, object value)
        {
            // We are read-only by default
        }
    }
}
