namespace Turbine.Unity.Bindings
{
    using Turbine.Bindings;
    using Turbine.ComponentModel;

    /// <summary>
    /// A source binding that provides access to the current data context.
    /// </summary>
    public class DataContextSourceBinding : SourceBinding
    {
        /// <summary>
        /// Raises a value change from the cached value to the specified <paramref name="dataContext"/>.
        /// </summary>
        /// <param name="dataContext">The new data context value.</param>
        public void SetDataContext(object dataContext)
        {
            // The notification is raised even when the new context equals the cached value.
            this.RaiseValueChanged(this.CachedValue, dataContext, false);
        }

        /// <inheritdoc/>
        public override void UpdateBindings(UpdateBindingsContext context)
        {
            // A disposed binding ignores updates, so no change is raised after disposal.
            if (this.IsDisposed)
                return;

            // This function updates the actual binding given current context.
            base.UpdateBindings(context);

            // The context is assumed to be a UnityUpdateBindingsContext. Any other context type
            // throws a NullReferenceException on the next line.
            var unityContext = context as UnityUpdateBindingsContext;

            // With no data context on the stack, the value becomes Undefined, so a binding outside
            // any context ends up reporting Undefined.
            var dataContext = unityContext.DataContextStack.Count > 0 ? unityContext.DataContextStack.Peek() : BindingValue.Undefined;
            // Reference inequality: only a different object instance raises a change, even if an
            // Equals override would call the two equal.
            if (this.CachedValue != dataContext)
            {
                this.RaiseValueChanged(this.CachedValue, dataContext, false);
            }
        }
    }
}
