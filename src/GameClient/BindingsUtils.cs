/*
 * Installs a set of bindings as one multi-binding on a target of a bindable, reusing the
 * multi-binding already there if one exists.
 */
using System;
using System.Linq;
using Turbine.Bindings;

namespace GameClient
{
    public static class BindingsUtils
    {
        public static void SetOrCreateMultiBinding(IBindable bindable, Type converterType, IBindingTarget target, params BindingBase[] bindings)
        {
            // If the target already has a binding that is not a MultiBinding, this cast throws.
            var myBinding = (MultiBinding)bindable.GetBinding(target);
            if(myBinding != null)
            {
                // On this path the existing converter is kept and converterType is ignored; the
                // old child bindings are disposed only after the new list is assigned.
                var list = myBinding.Bindings;
                myBinding.Bindings = bindings.ToList();
                foreach (var binding in list)
                {
                    binding.Dispose();
                }
            }
            else
            {
                myBinding = new MultiBinding();
                // converterType needs a public parameterless constructor and must implement
                // IMultiValueConverter.
                myBinding.Converter = (IMultiValueConverter)Activator.CreateInstance(converterType);
                myBinding.Bindings = bindings.ToList();
                bindable.SetBinding(target, myBinding);
            }
        }
    }
}
