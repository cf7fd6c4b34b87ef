/*
 * Keeps the bindings attached to an owner's targets, with one BindingContext per target. Each
 * context wires the binding and target according to the binding's effective mode. Source-to-target
 * modes write the value into the target and follow ValueChanged, and target-to-source modes copy
 * the target back and follow the target's change token. Replacing or removing a target's binding
 * disposes its old context and the binding with it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Turbine.Collections;
using Turbine.ComponentModel;

namespace Turbine.Bindings
{
    public class BindingsCollection : DisposableObject, IBindable
    {
        /// <summary>
        /// The owner is the object passed to each target as its TargetSource, so every target reads
        /// and writes properties on this owner.
        /// </summary>
        public object Owner { get; }

        public BindingsCollection(object owner)
        {
            Owner = owner;
        }

        /// <summary>
        /// A context owns its binding: disposing the context disposes the binding and sets Binding
        /// to null.
        /// </summary>
        private class BindingContext : IDisposable
        {
            public object TargetSource { get; }

            public IBindingTarget Target { get; }

            public BindingBase Binding { get; private set; }

            public BindingContext(object targetSource, IBindingTarget target, BindingBase binding)
            {
                TargetSource = targetSource;
                Target = target;
                Binding = binding;
                ChangeToken = null;

                var dataBinding = binding as DataBinding;
                if (dataBinding != null)
                {
                    // OneTime, OneWay and TwoWay write the current value to the target at once,
                    // but only OneWay and TwoWay keep following later changes.
                    if (dataBinding.EffectiveMode == BindingMode.OneTime ||
                        dataBinding.EffectiveMode == BindingMode.OneWay ||
                        dataBinding.EffectiveMode == BindingMode.TwoWay
                        )
                    {
                        UpdateTarget();

                        if (dataBinding.EffectiveMode == BindingMode.OneWay ||
                        dataBinding.EffectiveMode == BindingMode.TwoWay
                        )
                            this.Binding.ValueChanged += OnValueChanged;
                    }

                    // Because this step runs after the one above, a TwoWay binding first writes
                    // the source value to the target and then copies the target's value back. For
                    // example, a source value of 5 on a string target comes back as the formatted
                    // string.
                    if (dataBinding.EffectiveMode == BindingMode.OneWayToSource ||
                        dataBinding.EffectiveMode == BindingMode.TwoWay
                        )
                    {
                        UpdateSource();
                        RegisterChangeToken();
                    }
                }

                // A SourceBinding is wired in both directions whatever its mode.
                if (binding is SourceBinding)
                {
                    UpdateTarget();
                    this.Binding.ValueChanged += OnValueChanged;
                    RegisterChangeToken();
                }

                // PropertyChanged is followed so that a change of EffectiveMode rewires the
                // subscriptions without rebuilding the context.
                this.Binding.PropertyChanged += OnBindingPropertyChanged;
            }

            public void Dispose()
            {
                ClearChangeToken();

                var dataBinding = Binding as DataBinding;
                if (dataBinding != null)
                {
                    // Only OneWay and TwoWay targets are cleared on disposal; any failure while
                    // clearing is ignored so the rest of the teardown still runs.
                    if (dataBinding.EffectiveMode == BindingMode.OneWay ||
                        dataBinding.EffectiveMode == BindingMode.TwoWay
                        )
                    {
                        try
                        {
                            Target.ClearValue(TargetSource);
                        }
                        catch
                        {
                        }
                    }
                }

                Binding.ValueChanged -= OnValueChanged;
                Binding.PropertyChanged -= OnBindingPropertyChanged;

                Binding.Dispose();
                Binding = null;
            }

            public IChangeToken ChangeToken { get; private set; }

            /// <summary>
            /// Any previous token is cleared first, so at most one token per context is ever
            /// subscribed.
            /// </summary>
            private void RegisterChangeToken()
            {
                ClearChangeToken();

                ChangeToken = Target.CreateChangeToken(TargetSource);
                ChangeToken.Changed += OnTargetChanged;
            }

            private void ClearChangeToken()
            {
                if (ChangeToken != null)
                {
                    ChangeToken.Changed -= OnTargetChanged;
                    ChangeToken.Dispose();
                    ChangeToken = null;
                }
            }

            private void UpdateSource()
            {
                Binding.SetValue(Target.GetValue(TargetSource), false);
            }

            /// <summary>
            /// The value goes through several steps: an Undefined value is written as is; for
            /// string targets it is formatted with StringFormat; and null is replaced by
            /// TargetNullValue, which becomes "" on string targets when it is null. For example, 42
            /// with StringFormat "{0:D4}" becomes "0042". DoNothing leaves the target unchanged.
            /// </summary>
            private void UpdateTarget()
            {
                object value = null;

                try
                {
                    value = Binding.GetValue();

                    if (value != BindingValue.Undefined)
                    {
                        var targetTypeIsString = (Target.TargetType == typeof(string));

                        if (targetTypeIsString)
                        {
                            value = BindingSystem.Current.StringFormatter.Format(Binding, Binding.StringFormat, value);
                        }

                        if (value == null)
                        {
                            value = Binding.TargetNullValue;
                            if (targetTypeIsString && ReferenceEquals(value, null))
                                value = String.Empty;
                        }
                    }

                    if (value != BindingValue.DoNothing)
                        Target.SetValue(TargetSource, value);
                }
                catch (Exception ex)
                {
                    // On failure the error is reported and FallbackValue is written instead. If
                    // that write also fails, it is reported with isFallback true and nothing
                    // propagates.
                    try
                    {
                        BindingSystem.Current?.Debugger?.OnSetTargetException(Binding, Target, value, false, ex);
                        Target.SetValue(TargetSource, Binding.FallbackValue);
                    }
                    catch (Exception ex2)
                    {
                        BindingSystem.Current?.Debugger?.OnSetTargetException(Binding, Target, Binding.FallbackValue, true, ex2);
                    }
                }
            }

            /// <summary>
            /// On a mode change, both subscriptions are removed and re-added to match the new mode;
            /// no value is re-synced at that point.
            /// </summary>
            private void OnBindingPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
            {
                if (e.PropertyName.Equals("EffectiveMode"))
                {
                    var dataBinding = Binding as DataBinding;

                    Binding.ValueChanged -= OnValueChanged;
                    ClearChangeToken();

                    if (dataBinding.EffectiveMode == BindingMode.OneWay ||
                        dataBinding.EffectiveMode == BindingMode.TwoWay
                        )
                        Binding.ValueChanged += OnValueChanged;

                    if (dataBinding.EffectiveMode == BindingMode.OneWayToSource ||
                        dataBinding.EffectiveMode == BindingMode.TwoWay
                        )
                        RegisterChangeToken();
                }
            }

            public void OnValueChanged(object sender, System.EventArgs args)
            {
                UpdateTarget();
            }

            public void OnTargetChanged(object sender, System.EventArgs args)
            {
                UpdateSource();
            }
        }

        /// <summary>
        /// Created lazily on the first SetBinding; null means no bindings have been set.
        /// </summary>
        private IList<BindingContext> bindingContexts;

        protected override void OnDisposed()
        {
            if (bindingContexts != null)
            {
                foreach (var bindingContext in bindingContexts)
                    bindingContext.Dispose();
            }

            bindingContexts = null;

            base.OnDisposed();
        }

        public BindingBase GetBinding(IBindingTarget target)
        {
            var bindingContexts = this.bindingContexts;
            if (bindingContexts == null)
                return null;

            // The `==` test on an interface type compares references, so targets are matched by
            // identity.
            var bindingContext = bindingContexts
                .Where(bc => bc.Target == target)
                .FirstOrDefault();

            return bindingContext?.Binding;
        }

        /// <summary>
        /// Setting a binding replaces any binding already on that target, and null removes it. The
        /// old context is disposed before the new one is built, so a OneWay or TwoWay target is
        /// cleared before it receives its new value.
        /// </summary>
        public void SetBinding(IBindingTarget target, BindingBase binding)
        {
            if (bindingContexts == null)
                bindingContexts = new List<BindingContext>();

            bool add = true;
            var index = bindingContexts.Count;

            for (int i = 0; i < bindingContexts.Count; i++)
            {
                var b = bindingContexts[i];

                if (b.Target == target)
                {
                    b.Dispose();
                    index = i;
                    add = false;
                    break;
                }
            }

            if (binding != null)
            {
                // Building the context performs the initial sync immediately, so the target or
                // source is updated before SetBinding returns.
                var bindingContext = new BindingContext(Owner, target, binding);

                if (add)
                    bindingContexts.Add(bindingContext);
                else
                    bindingContexts[index] = bindingContext;
            }
            else
            {
                // The list is dropped only when it was already empty; removing the last remaining
                // entry leaves an empty list.
                if (bindingContexts.Count() == 0)
                {
                    bindingContexts = null;
                }
                else if (!add)
                {
                    bindingContexts.RemoveUnordered(index);
                }
            }
        }

        public virtual void UpdateBindings(UpdateBindingsContext context)
        {
            if (bindingContexts == null)
                return;

            // Iterating over a snapshot lets a binding's update add or replace entries in this
            // collection without breaking the loop.
            foreach (var bindingContext in bindingContexts.ToArray())
                bindingContext.Binding?.UpdateBindings(context);
        }
    }
}
