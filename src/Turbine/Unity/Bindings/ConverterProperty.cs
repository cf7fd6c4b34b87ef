namespace Turbine.Unity.Bindings
{
    using System;
    using System.ComponentModel;
    using System.Reflection;
    using UnityEngine;
    using ILogger = Turbine.Logging.ILogger;
    using Turbine;
    using Turbine.Bindings;
    using Turbine.Logging;
    using Turbine.Unity.TypeConverters;

    /// <summary>
    /// Unity serializable representation of a type converter property.
    /// </summary>
    [Serializable]
    public class ConverterProperty : Turbine.ComponentModel.NotificationObject
    {
        #region Logging

        /// <summary>
        /// Gets the logger to use.
        /// </summary>
        protected ILogger Logger { get; set; } = LogManager.Current.GetLogger<ConverterProperty>();

        #endregion

        #region Properties

        /// <summary>
        /// Serialized <see cref="PropertyName"/>.
        /// </summary>
        [SerializeField]
        private string propertyName;

        /// <summary>
        /// Gets the property name of the converter property.
        /// </summary>
        public string PropertyName
        {
            get
            {
                return this.propertyName;
            }
            private set
            {
                // The property name is a serialized field, so SetProperty only raises a
                // notification when it is set from code, not when Unity deserializes it.
                this.SetProperty(ref this.propertyName, value, nameof(PropertyName), null);
            }
        }

        /// <summary>
        /// Backing field for <see cref="ConverterType"/>.
        /// </summary>
        private Type converterType;

        /// <summary>
        /// Gets the type of the converter.
        /// </summary>
        public Type ConverterType
        {
            get
            {
                return this.converterType;
            }
            set
            {
                this.SetProperty(ref this.converterType, value, nameof(ConverterType), null);
            }
        }

        /// <summary>
        /// Backing field for <see cref="Value"/>.
        /// </summary>
        private object value;

        /// <summary>
        /// Gets or sets the value of the converter property.
        /// </summary>
        public object Value
        {
            get
            {
                return this.value;
            }
            set
            {
                // Each change of Value recomputes RawValue through OnValueChanged, which keeps the
                // serialized string in step with the object value.
                this.SetProperty(ref this.value, value, nameof(Value), this.OnValueChanged);
            }
        }

        /// <summary>
        /// Serialized <see cref="RawValue"/>.
        /// </summary>
        [SerializeField]
        private string rawValue;

        /// <summary>
        /// Gets the raw string value of the current <see cref="ConverterProperty"/> instance. This property is a read-only translation of the <see cref="ConverterProperty.Value"/> using the current <see cref="TypeConverter"/> instance.
        /// </summary>
        public string RawValue
        {
            get
            {
                return this.rawValue;
            }
            private set
            {
                this.SetProperty(ref this.rawValue, value, nameof(RawValue), null);
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Constructs a new <see cref="ConverterProperty"/> instance.
        /// </summary>
        public ConverterProperty()
        {
        }

        /// <summary>
        /// Constructs a new <see cref="ConverterProperty"/> instance.
        /// </summary>
        /// <param name="converterType">The type of the <see cref="TypeConverter"/> instance that is used to convert the property value to string.</param>
        /// <param name="propertyName">The name of the property which the property refers to.</param>
        /// <param name="value">The value of the <see cref="ConverterProperty"/>, which can be converted to a string for serialization.</param>
        public ConverterProperty(Type converterType, string propertyName, object value)
        {
            // The name is checked before the converter type, so a missing name is reported first
            // when both are invalid.
            Guard.Argument.IsNotNullOrEmpty(propertyName, "propertyName");
            Guard.Argument.IsNotNull(converterType, "converterType");

            this.PropertyName = propertyName;
            this.ConverterType = converterType;
            // Value is assigned last because OnValueChanged needs ConverterType and the property
            // name to already be set.
            this.Value = value;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Initializes the <see cref="ConverterProperty"/> by resolving the <see cref="ConverterProperty.PropertyName"/> into an interned string.
        /// </summary>
        public void Initialize()
        {
            // Because ConverterProperty instances are created during deserialization they don't see the string lookup calls from constructors, therefore we need to resolve the property name here.
            this.PropertyName = StringLookup.Current.GetString(this.PropertyName);
        }

        #endregion
        
        #region Event Handlers

        /// <summary>
        /// Called when the <see cref="ConverterProperty.Value"/> property value has changed.
        /// </summary>
        private void OnValueChanged(object oldValue, object newValue)
        {
            // Attempt to resolve the property and converter to ensure their correctness.
            var propertyAccessor = BindingSystem.Current.AccessorProvider.GetPropertyAccessorByType(this.ConverterType, this.propertyName, BindingFlags.Public | BindingFlags.Instance);
            // An unknown property is logged and RawValue keeps its previous content rather than
            // being cleared.
            if (propertyAccessor == null)
            {
                this.Logger.Error("Unrecognized converter property \"{0}.{1}\".", this.ConverterType, this.propertyName);
                return;
            }

            try
            {
                // GetValueType is called with a null target, so the value type comes from the
                // accessor's declared type and not from any instance.
                var converter = (Turbine.Unity.TypeConverters.UnityTypeConverters.GetConverter(propertyAccessor.GetValueType(null)));
                this.RawValue = converter.ConvertToString(this.value);
            }
            catch
            {
                // Any conversion failure, including a missing converter, leaves an empty raw
                // string instead of propagating the exception.
                this.RawValue = "";
            }
        }

        #endregion
    }
}
