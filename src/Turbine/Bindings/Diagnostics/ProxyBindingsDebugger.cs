/*
 * Lets callers hand one fixed IBindingDebugger to binding code and swap the real debugger behind
 * it later. The constructor creates a private nested instance; Target reads and writes that
 * instance's Target, and BindingDebugger returns the instance itself. Each notification method on
 * the instance passes its arguments unchanged to Target, or does nothing while Target is null.
 */
using System;

namespace Turbine.Bindings.Diagnostics
{
    /// <summary>
    /// Proxies all methods of IBindingsDebugger to another IBindingsDebugger, which can changed at any time.
    /// </summary>
    public class ProxyBindingsDebugger
    {
        /// <summary>
        /// Created once in the constructor and never replaced, so the reference returned by
        /// BindingDebugger stays the same across Target changes.
        /// </summary>
        private ProxyBindingsDebuggerInstance instance;


        /// <summary>
        /// Gets or sets the target debugger.
        /// </summary>
        public IBindingDebugger Target
        {
            get
            {
                return this.instance.Target;
            }
            set
            {
                // The new target receives the next notification, and code already holding
                // BindingDebugger needs no update.
                this.instance.Target = value;
            }
        }

        /// <summary>
        /// Gets the IBindingsDebugger instance that proxies all calls to Target.
        /// </summary>
        public IBindingDebugger BindingDebugger
        {
            get
            {
                return this.instance;
            }
        }


        /// <summary>
        /// Initializes a new instance of the ProxyBindingsDebugger class.
        /// </summary>
        public ProxyBindingsDebugger()
        {
            this.instance = new ProxyBindingsDebuggerInstance();
        }


        private class ProxyBindingsDebuggerInstance : IBindingDebugger
        {


            public IBindingDebugger Target
            {
                get;
                set;
            }


            public void OnSetTargetException(BindingBase binding, IBindingTarget bindingTarget, object value, bool isFallback, Exception exception)
            {
                // With a null Target every notification is a no-op, so events raised before a
                // target is set are dropped, not queued.
                if (this.Target != null)
                    this.Target.OnSetTargetException(binding, bindingTarget, value, isFallback, exception);
            }

            public void OnSetValueException(BindingBase binding, object value, Exception exception)
            {
                if (this.Target != null)
                    this.Target.OnSetValueException(binding, value, exception);
            }

            public void OnSourceChanged(BindingBase binding, object oldSource, object newSource)
            {
                if (this.Target != null)
                    this.Target.OnSourceChanged(binding, oldSource, newSource);
            }

            public void OnValueChanged(BindingBase binding, object oldValue, object newValue)
            {
                if (this.Target != null)
                    this.Target.OnValueChanged(binding, oldValue, newValue);
            }

            public void OnValueException(BindingBase binding, Exception exception)
            {
                if (this.Target != null)
                    this.Target.OnValueException(binding, exception);
            }
        }
    }
}
