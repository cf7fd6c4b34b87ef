/*
 * Holds the state of one binding update pass: a stack of the objects being bound, which relative
 * sources read, a stack of bindings, and optional services.
 */
using System;
using Turbine.Collections;

namespace Turbine.Bindings
{
    public class UpdateBindingsContext : IServiceProvider
    {
        public ListStack<object> ObjectStack => objectStack;
        public ListStack<BindingBase> BindingsStack => bindingsStack;

        public UpdateBindingsContext()
        {
        }

        public UpdateBindingsContext(IServiceProvider serviceProvider)
        {
            this.serviceProvider = serviceProvider;
        }

        private IServiceProvider serviceProvider;
        private ListStack<object> objectStack = new ListStack<object>(32);
        private ListStack<BindingBase> bindingsStack = new ListStack<BindingBase>(8);
        
        public object GetService(Type serviceType)
        {
            // Without a provider, every service lookup returns null.
            return serviceProvider?.GetService(serviceType);
        }
    }
}
