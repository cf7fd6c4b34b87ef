using System;
using System.ComponentModel;
using Turbine.ComponentModel;
using Turbine.Logging;
using Turbine.Reflection;
using Turbine.Threading.Deferrable;
using Turbine;
using UnityEngine;

namespace Turbine.Unity.Styling
{
    /// <summary>
    /// Implements a <see cref="IStyleRuleDefinition"/>.
    /// </summary>
    public class StyleRuleDefinition : NotificationObject, IStyleRuleDefinition
    {
        /// <summary>
        /// The logger.
        /// </summary>
        protected Turbine.Logging.ILogger Logger { get; set; } = LogManager.Current.GetLogger<StyleRuleDefinition>();

        public StyleRuleDefinition(Type targetType, string propertyName, string rawValue)
        {
            Guard.Argument.IsNotNull(targetType, "targetType");
            // An empty property name is rejected, since properties are looked up by name.
            Guard.Argument.IsNotNullOrEmpty(propertyName, "propertyName");

            this.TargetType = targetType;
            this.PropertyName = propertyName;
            // Assigning through the setter parses the text into Value immediately.
            this.RawValue = rawValue;
        }

        public StyleRuleDefinition(Type targetType, string propertyName, object value)
        {
            Guard.Argument.IsNotNull(targetType, "targetType");
            Guard.Argument.IsNotNullOrEmpty(propertyName, "propertyName");

            this.TargetType = targetType;
            this.PropertyName = propertyName;
            // Assigning through the setter fills RawValue with the text form of the value.
            this.Value = value;
        }

        /// <summary>
        /// Gets or sets the value of <see cref="IsEnabled"/>.
        /// </summary>
        private bool isEnabled = true;

        /// <summary>
        /// Gets or sets a value indicating whether the style rule is enabled..
        /// </summary>
        public bool IsEnabled
        {
            get { return isEnabled; }
            set { this.SetProperty(ref isEnabled, value, "IsEnabled"); }
        }

        /// <summary>
        /// Gets the target component type.
        /// </summary>
        public Type TargetType { get; private set; }

        /// <summary>
        /// Gets the property name.
        /// </summary>
        public String PropertyName { get; private set; }

        /// <summary>
        /// Gets the type of the property.
        /// </summary>
        public Type PropertyType
        {
            get
            {
                var propertyAccessor = StyleSystem.Current?.AccessorProvider?.GetPropertyAccessorByType(this.TargetType, this.PropertyName);
                var type = propertyAccessor?.GetValueType(null);
                // Asset-typed properties report AssetReference as their type, and a missing
                // accessor gives null.
                if (typeof(UnityEngine.Object).IsAssignableFrom(type))
                {
                    return typeof(AssetReference);
                } else
                {
                    return type;
                }
            }
        }

        /// <summary>
        /// Gets or sets the value of <see cref="RawValue"/>.
        /// </summary>
        private String rawValue;

        /// <summary>
        /// Gets or sets the raw value.
        /// </summary>
        public String RawValue
        {
            get { return rawValue; }
            set { this.SetProperty<string>(ref this.rawValue, value, "RawValue", this.OnRawValueChanged); }
        }

        /// <summary>
        /// Called when the raw value has changed.
        /// </summary>
        private void OnRawValueChanged(String oldValue, String newValue)
        {
            // RawValue and Value update each other; updatingValue stops that from recursing
            // forever.
            if (updatingValue)
                return;

            try
            {
                updatingValue = true;
                this.Value = StyleSystem.Current.StyleDefinitionParser.ParseDefinition(this.TargetType, this.PropertyName, newValue);
                }
            catch (Exception e)
            {
                Logger.Error("Failed to convert component property \"{0}.{1}\" value from \"{2}\": {3}", this.TargetType, this.PropertyName, this.RawValue, e);
                // The error is logged and then rethrown, so an invalid raw value makes the
                // RawValue setter throw.
                throw;
            }
            finally
            {
                updatingValue = false;
            }
        }

        /// <summary>
        /// Gets or sets the value of <see cref="Value"/>.
        /// </summary>
        private object value;

        /// <summary>
        /// Gets or sets the value of the definition.
        /// </summary>
        public object Value
        {
            get { return this.value; }
            set
            {
                // Plain asset references are wrapped so that Apply recognises them as deferred
                // values.
                if (value is AssetReference && !(value is StyleAssetReference))
                {
                    value = new StyleAssetReference((AssetReference)value);
                }
                this.SetProperty<object>(ref this.value, value, "Value", this.OnValueChanged);
            }
        }

        /// <summary>
        /// Called when the value has changed.
        /// </summary>
        private void OnValueChanged(object oldValue, object newValue)
        {
            if (updatingValue)
                return;

            try
            {
                updatingValue = true;
                // A null value is written back as an empty raw string.
                this.RawValue = (newValue != null) ? StyleSystem.Current.StyleDefinitionParser.ToString(this.TargetType, this.PropertyName, newValue) : "";
            }
            finally
            {
                updatingValue = false;
            }
        }

        /// <summary>
        /// <c>true</c> if we are updateing a value, <c>false</c> otherwise.
        /// </summary>
        private bool updatingValue;


        /// <summary>
        /// Applies the rule definition to a component.
        /// </summary>
        /// <param name="component">The target component.</param>
        /// <param name="shouldApplyCheck">A method that is called once an asynchronous operations completes and the value is about to be applied so that it can be canceled.</param>
        public void Apply(UnityEngine.Component component, Func<bool> shouldApplyCheck = null)
        {
            Guard.Argument.IsNotNull(component, "component");

            // Undefined values, from failed or ignored parses, are skipped without changing the
            // component.
            if (this.Value == Turbine.Value.Undefined)
                return;

            if (!this.TargetType.IsInstanceOfType(component))
            {
                Logger.Error("The target component \"{0}.{1}\" is not an instance of \"{2}\".", component.gameObject.name, component.GetType(), this.TargetType);
                return;
            }

            var propertyAccessor = StyleSystem.Current.AccessorProvider.GetPropertyAccessor(component, this.PropertyName);
            if (propertyAccessor == null)
            {
                Logger.Warn("No property accessor available to set \"{0}.{1}\".", this.TargetType, this.PropertyName);
                return;
            }
            try
            {
                // Resolve the value, or set it directly
                if (!(this.Value is Turbine.Threading.Deferrable.IDeferredValue<UnityEngine.Object>))
                {
                    propertyAccessor.SetValue(component, this.Value);
                }
                else
                {
                    ((Turbine.Threading.Deferrable.IDeferredValue<UnityEngine.Object>)this.Value).GetValueDeferred().Always(
                        (value, exc) =>
                    {
                        if (exc != null)
                        {
                            Logger.Error("Failed to set async value \"{0}\" on \"{1}\": {2}", this.PropertyName, component.gameObject.name, exc);
                            return;
                        }

                        // The check runs only after the asynchronous load has finished, so the
                        // caller can cancel when the target is no longer styled.
                        if (shouldApplyCheck != null && !shouldApplyCheck())
                            return;

                        propertyAccessor.SetValue(component, value);

                    });
                }
            }
            catch (Exception e)
            {
                Logger.Error("Failed to set \"{0}\" on \"{1}\": {2}", this.PropertyName, component.gameObject.name, e);
            }
        }

        public void Clear(UnityEngine.Component component)
        {
            Guard.Argument.IsNotNull(component, "component");

            if (!this.TargetType.IsInstanceOfType(component))
            {
                Logger.Error("The target component \"{0}.{1}\" is not an instance of \"{2}\".", component.gameObject.name, component.GetType(), this.TargetType);
                return;
            }

            var propertyAccessor = StyleSystem.Current.AccessorProvider.GetPropertyAccessor(component, this.PropertyName);
            if (propertyAccessor == null)
            {
                Logger.Warn("No property accessor available to set \"{0}.{1}\".", this.TargetType, this.PropertyName);
                return;
            }
            try
            {
                // The property is cleared by writing Value.Undefined to it.
                propertyAccessor.SetValue(component, Turbine.Value.Undefined);
            }
            catch (Exception e)
            {
                Logger.Error("Failed to set \"{0}\" on \"{1}\": {2}", this.PropertyName, component.gameObject.name, e);
            }
        }

        public override string ToString()
        {
            return string.Format("{0}.{1} ({2})", this.TargetType.Name, this.PropertyName, this.PropertyType.Name);
        }
    }
}
